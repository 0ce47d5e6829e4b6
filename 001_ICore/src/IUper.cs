/*
 * Stores uploaded files and copies of remote images. SaveAs checks a posted file's extension and
 * size, saves it in a dated folder and records its pixel size. It then asks a remote upload page,
 * through GetWebHtml with an "uperkey" header from app settings, to take the file, and deletes the
 * local copy when the reply starts with "1". WebSaveAs downloads a URL to the matching local path
 * and makes two thumbnails through IPicer, reading IPicer's thread-static Width and Height.
 * Failures come back as messages in UperMsg or UperWebMsg, or as GetWebHtml's returned text,
 * rather than as exceptions.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Web;
using System.Configuration;

namespace ICore
{
    public class IUper
    {
        /// <summary>
        /// 错误信息
        /// </summary>
        public string UperMsg = string.Empty;
        /// <summary>
        /// 文件最大
        /// </summary>
        public int UpMaxSize = 8000000;

        /// <summary>
        /// 外网文件上传信息
        /// </summary>
        public string UperWebMsg = "";

        //存储图片宽高   
        public int iImgWidth, iImgheight;
        /// <summary>
        /// 存储图片
        /// </summary>
        /// <param name="url">原图路径</param>
        /// <returns></returns>
        public bool WebSaveAs(string url)
        {
            if (url == null || url == string.Empty)
            {
                return false;
            }
            // After unescaping, the text following the host name is kept: the added count is the
            // length of the searched host name. The result is the site-relative path, which is
            // reused for the local file.
            url = IChecking.UnEscape(url);
            string image = url.Substring(url.IndexOf("travelsite.example") + 18);
            // Only the directory part is mapped to disk, and it is created if missing.
            string fl = HttpContext.Current.Server.MapPath(image.Substring(0, image.LastIndexOf("/")));
            if (!System.IO.Directory.Exists(fl))
            {
                // 不存在，创建文件夹
                try
                {
                    System.IO.Directory.CreateDirectory(fl);
                }
                catch (Exception ex1)
                {
                    UperMsg = ex1.ToString();
                    return false;
                }
            }
            image = System.Web.HttpContext.Current.Server.MapPath(image);
            WebClient wc = new WebClient();
            try
            {
                wc.DownloadFile(url, image);
                string ext = System.IO.Path.GetExtension(image);
                // Only lowercase ".jpg" and ".gif" get thumbnails. ".JPG" or ".png" files are
                // saved without them.
                if (ext == ".jpg" || ext == ".gif")
                {
                    IPicer.GetPicInfo(image);
                    string small = IPicer.GetPicSmallName(image);
                    string smalls = IPicer.GetPicSmallNames(image);
                    #region  自动生成图片类型
                    // A path containing "header" after its first character gets a single 100x100
                    // stretched thumbnail under the "_small" name.
                    if (image.IndexOf("header") > 0)//中间头部文件目录特殊
                    {
                        IPicer.MakeThumbnail(image, small, 100, 100, "HW");//这个是固定的 不要变
                    }
                    else
                    {
                        // iRate is the width divided by 150. Below 5, meaning under 750 pixels
                        // wide, Cut is used. Otherwise H is chosen when height/iRate ≤ 90, else W.
                        // For example 1500x600 gives iRate 10 and 60 → H, while 1500x1200 gives
                        // 120 → W. Both thumbnails use the same mode.
                        int iRate = (IPicer.Width / 150);//比例
                        string strType = string.Empty;
                        //需要生产小图片类小于 5
                        if (iRate < 5)
                        {
                            strType = "Cut";
                        }

                        else if (IPicer.Height / iRate <= 90)//生成宽度类型  
                        {
                            strType = "H";
                        }
                        else //生成高度类型 
                        {
                            strType = "W";
                        }

                        IPicer.MakeThumbnail(image, small, 135, 71, strType);//生成小图
                        IPicer.MakeThumbnail(image, smalls, 200, 130, strType);//生成中图
                    }
                    #endregion
                }
                return true;
            }
            catch (Exception ex)
            {
                UperMsg = ex.ToString() + url;
                return false;
            }
            finally
            {
                // The finally block disposes the WebClient after success and after failure.
                wc.Dispose();
                wc = null;
            }
        }

        /// <summary>
        /// 文件保存
        /// </summary>
        /// <param name="post1">文件域</param>
        /// <param name="ty">文件类型：1酒店/2专题</param>
        /// <param name="extPat">允许上传的格式</param>
        /// <returns></returns>
        public string SaveAs(System.Web.HttpPostedFile post1, int ty, string extPat)
        {
            if (post1 == null)
            {
                UperMsg = "上传控件无效";
                return string.Empty;
            }

            string picPath = post1.FileName;

            //扩展名
            string ext = System.IO.Path.GetExtension(picPath);
            // An extension is required. It is then matched as a whole word inside extPat, ignoring
            // case, so "jpg" passes for "jpg|gif" and "jp" does not.
            if (picPath == string.Empty || ext == string.Empty)
            {
                UperMsg = "文件名为空";
                return string.Empty;
            }

            //能上传文件类型
            if (!Regex.IsMatch(extPat, @"\b" + Regex.Escape(ext.Substring(1)) + @"\b", RegexOptions.IgnoreCase))
            {
                UperMsg = "不允许上传此类型的文件";
                return string.Empty;

            }
            //文件大小判断
            int fileLength = post1.ContentLength;
            // ContentLength is in bytes and UpMaxSize defaults to 8,000,000.
            if (fileLength > UpMaxSize)
            {
                UperMsg = "文件过大";
                return string.Empty;
            }

            string uperWeb = string.Empty;//域名
            string serverWeb = string.Empty;//上传地址
            string webFile = string.Empty;//存储文件的路径
            // Because of the parameter order, serverWeb receives the site domain and uperWeb
            // receives the remote upload page URL. A ty outside 1 to 3 leaves webFile empty and is
            // rejected below.
            GetWebFilePath(ty, ref serverWeb, ref uperWeb, ref webFile);
            if (webFile.Length <= 0)
            {
                UperMsg = "上传类型未能匹配。";
                return string.Empty;
            }

            //文件存储目录          
            string fl = GetFloder();
            string fl2 = GetFileRanName();

            // serverWeb becomes the file's public URL, and webFile is then mapped to the matching
            // disk folder.
            serverWeb = serverWeb + webFile + fl + "/" + fl2 + ext;
            webFile = System.Web.HttpContext.Current.Server.MapPath(webFile);
            string savepath = webFile + fl + "/" + fl2 + ext;
            //检查文件夹是否存在，不存在创建
            if (!System.IO.Directory.Exists(webFile + fl))
            {
                // 不存在，创建文件夹
                try
                {
                    System.IO.Directory.CreateDirectory(webFile + fl);
                }
                catch (Exception ex1)
                {
                    UperMsg = ex1.ToString();
                    return string.Empty;
                }

            }

            //保存
            try
            {
                post1.SaveAs(savepath);
                //取得上传文件宽高
                GetImgWidthHeight(savepath);
                // The public URL is escaped onto the upload page's furl parameter. The whole
                // string is unescaped again before the request, so the request carries the raw
                // URL.
                serverWeb = uperWeb + IChecking.Escape(serverWeb);
                // The reply is trimmed, cut to one character and stripped of quotes. Any reply
                // starting with "1", such as "1ok", counts as success.
                string reply = IChecking.StrToEmpty(GetWebHtml(IChecking.UnEscape(serverWeb)), 1);
                //上传文件成功
                if (reply == "1")
                {
                    UperMsg = string.Empty;
                    // The local copy is deleted once the remote side has accepted it. The caller
                    // gets back the relative "year/month/day/name.ext" path.
                    System.IO.File.Delete(savepath);
                    return fl + "/" + fl2 + ext;
                }
                else
                {
                    UperWebMsg = reply;
                    return string.Empty;
                }



            }
            catch (Exception ex1)
            {
                UperMsg = ex1.ToString();
                return string.Empty;
            }
        }

        /// <summary>
        /// 文件存储外网域名
        /// </summary>
        /// <param name="ty">文件类型</param>
        /// <returns></returns>
        public static string GetWebFilePath(int ty)
        {
            // Types 1 and 2 map to the public image base URLs; any other type gives an empty
            // string.
            string path = string.Empty;
            switch (ty)
            {
                case 1:
                    path = "http://img.travelsite.example/hotel/";
                    break;
                case 2:
                    path = "http://img.travelsite.example/expand/";
                    break;
            }
            return path;
        }

        /// <summary>
        /// 获取路径
        /// </summary>
        /// <param name="ty"></param>
        /// <param name="domainUp"></param>
        /// <param name="domainSave"></param>
        /// <param name="path"></param>
        public static void GetWebFilePath(int ty, ref string domainUp, ref string domainSave, ref string path)
        {
            // All three outputs are reset first. domainSave is set to the remote upload page for
            // every type, and type 3 shares the "/hotel/" path with type 1 under a different
            // domain.
            domainUp = string.Empty;
            path = string.Empty;
            domainSave = "http://img.travelsite.example/FileUp.aspx?furl=";
            switch (ty)
            {
                case 1:
                    path = "/hotel/";
                    domainUp = "http://www.travelsite.example";
                    break;
                case 2:
                    path = "/expand/";
                    domainUp = "http://www.travelsite.example";
                    break;
                case 3:
                    path = "/hotel/";
                    domainUp = "http://admin.travelsite.example";
                    break;
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="ty">文件类型</param>
        /// <param name="filename">相对目录</param>
        /// <returns></returns>
        public bool Delete(int ty, string filename)
        {
            string path = string.Empty;
            string uperWeb = string.Empty;//域名
            string serverWeb = string.Empty;//删除地址
            GetWebFilePath(ty, ref uperWeb, ref serverWeb, ref path);
            // Of the values GetWebFilePath returns, only the path is used. The reply must be
            // exactly "1", untrimmed, unlike in SaveAs.
            uperWeb = "http://img.travelsite.example/Filedel.aspx?furl=" + IChecking.Escape(path + filename);
            if (GetWebHtml(uperWeb) == "1")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 存储位置目录  年/月/日/名
        /// </summary>
        /// <returns></returns>
        public static string GetFloder()
        {
            // Month and day are not zero-padded, so March becomes "3".
            return System.DateTime.Now.Year.ToString() + "/" + System.DateTime.Now.Month + "/" + System.DateTime.Now.Day;
        }

        /// <summary>
        /// 生成随机文件名
        /// </summary>
        /// <returns></returns>
        public static string GetFileRanName()
        {
            Random rd = new Random();
            // The date and time parts and a random number from 0 to 9999 are joined without
            // padding or separators, so names vary in length.
            string ranname = System.DateTime.Now.Year.ToString() + System.DateTime.Now.Month + System.DateTime.Now.Day +
                System.DateTime.Now.Hour + System.DateTime.Now.Minute + System.DateTime.Now.Second + System.DateTime.Now.Millisecond + rd.Next(10000);
            return ranname;
        }

        /// <summary>
        /// 获取网页HTML
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string GetWebHtml(string url)
        {
            string shtml = "";
            // Without an "UperKey" setting a fixed message is returned, which never starts with
            // "1", so SaveAs and Delete treat it as a failure.
            if (ConfigurationManager.AppSettings["UperKey"] == null)
            {
                return "您需要设置UPERKEY.";
            }
            WebResponse pres = null;
            try
            {
                WebRequest wr = WebRequest.Create(url);
                //添加Header
                wr.Headers.Add("uperkey", ConfigurationManager.AppSettings["UperKey"]);
                pres = wr.GetResponse();
                Stream st = pres.GetResponseStream();
                // The body is read with Encoding.Default. Any exception's message becomes the
                // return value, so callers tell success apart only by comparing the reply with
                // "1".
                StreamReader sr = new StreamReader(st, Encoding.Default);
                shtml = sr.ReadToEnd();
                sr.Dispose();
                st.Dispose();
                pres.Close();

                wr = null;
                st = null;
                pres = null;
                sr = null;
            }
            catch (Exception e)
            {
                shtml = e.Message;
            }
            finally
            {
                // pres is set to null after a normal close, so this close runs only when a failure
                // happened after the response was obtained.
                if (pres != null)
                {
                    pres.Close();
                }
            }
            return shtml;
        }

        /// <summary>
        /// 获取文件宽高
        /// </summary>
        /// <param name="url"></param>
        public void GetImgWidthHeight(string url)
        {
            // The size goes into the instance fields. Image.FromFile throws OutOfMemoryException
            // on a file that is not an image, and SaveAs catches that and reports the upload as
            // failed.
            System.Drawing.Image img = System.Drawing.Image.FromFile(url);
            iImgWidth = img.Width;
            iImgheight = img.Height;
            img.Dispose();
        }
    }
}
