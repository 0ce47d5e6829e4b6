/*
 * Builds an HTML pager for the current request. The page count comes from PageSize and
 * RecordCount, PageNumber is clamped into range, and every link repeats the current query string
 * with "pn" replaced. The no-argument and two-argument constructors read "pn" from the query
 * string, so they need a live HttpContext. PageSize must be set before GetJumper runs because it
 * divides by it. When all records fit on one page the result is an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;

namespace ICore
{
    public class IPageJumper
    {
        public int PageSize;//每页大小
        public int PageNumber;//页码
        public int RecordCount;//记录总数
        public int PageCount;//总页数

        public IPageJumper()
        {
            GetPageNumber();
        }

        public IPageJumper(int pgSize, int rdCount)
        {
            GetPageNumber();
            GetJumper(pgSize, rdCount);
        }

        public IPageJumper(int pgNumber, int pgSize, int rdCount)
        {
            GetJumper(pgNumber, pgSize, rdCount);
        }

        public string GetJumper()
        {
            // This is ceiling division: 95 records at 10 per page gives 9, then 90 < 95 raises it
            // to 10. A PageSize of 0 throws DivideByZeroException.
            PageCount = RecordCount / PageSize;
            if (PageCount * PageSize < RecordCount)
                PageCount++;
            if (PageCount <= 1)
            {
                return string.Empty;
            }
            if (PageNumber < 1)
            {
                PageNumber = 1;
            }
            else if (PageNumber > PageCount)
            {
                PageNumber = PageCount;
            }
            string url = HttpContext.Current.Request.FilePath + "?";
            string flag = "";
            // Each key except "pn" is encoded again with the request's ContentEncoding. flag puts
            // "&" between pairs and leaves a trailing "&" so that "pn=" can be appended directly.
            foreach (string s in HttpContext.Current.Request.QueryString)
            {
                if (s == "pn")
                {
                    continue;
                }
                url = url + flag + HttpUtility.UrlEncode(s, HttpContext.Current.Request.ContentEncoding) + "=" + HttpUtility.UrlEncode(HttpContext.Current.Request.QueryString[s], HttpContext.Current.Request.ContentEncoding);
                if (flag == "")
                {
                    flag = "&";
                }
            }
            url += flag;



            StringBuilder jumpStr = new StringBuilder("<div class=\"pg\">");

            //生成页码
            int startPage = PageNumber - 5;
            // The window runs from PageNumber-5 to PageNumber+5 and starts no lower than 1. Below
            // page 7 the end is pushed to 10, and it is then capped at PageCount. Page 3 of 40
            // shows 1..10, and page 20 shows 15..25.
            int endPage = PageNumber + 5;
            if (startPage <= 0)
            {
                startPage = 1;
            }
            if (PageNumber < 7)
            {
                endPage = 10;
            }
            if (endPage > PageCount)
            {
                endPage = PageCount;
            }
            // First and previous links appear only after page 1, next and last only before the
            // final page, and the current page is plain text.
            if (PageNumber > 1)
            {
                jumpStr.Append("<a href=\"" + url + "pn=1\">首页</a>&nbsp;<a href=\"" + url + "pn=" + (PageNumber - 1).ToString() + "\">上一页</a>&nbsp;");
            }
            for (int i = startPage; i <= endPage; i++)
            {
                if (i == PageNumber)
                {
                    jumpStr.Append(PageNumber.ToString() + "&nbsp;");
                }
                else
                {
                    jumpStr.Append("<a href=\"" + url + "pn=" + i.ToString() + "\">" + i.ToString() + "</a>&nbsp;");
                }
            }
            if (PageNumber < PageCount)
            {
                jumpStr.Append("<a href=\"" + url + "pn=" + (PageNumber + 1).ToString() + "\">下一页</a>&nbsp;<a href=\"" + url + "pn=" + PageCount.ToString() + "\">尾页</a>");
            }
            jumpStr.Append("</div>");
            return jumpStr.ToString();

        }

        public string GetJumper(int pgNumber, int pgSize, int rdCount)
        {
            PageNumber = pgNumber;
            PageSize = pgSize;
            RecordCount = rdCount;
            return GetJumper();
        }

        public string GetJumper(int pgSize, int rdCount)
        {
            PageSize = pgSize;
            RecordCount = rdCount;
            return GetJumper();
        }

        private void GetPageNumber()
        {
            // A missing, non-numeric, zero or negative "pn" falls back to page 1.
            int pn = 0;
            Int32.TryParse(HttpContext.Current.Request.QueryString["pn"], out pn);
            if (pn > 0)
            {
                PageNumber = pn;
            }
            else
                PageNumber = 1;
        }
    }
}
