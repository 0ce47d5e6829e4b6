/*
 * Checks IPageJumper links and the IRandomCode captcha inside a hand-built HttpContext, with no
 * web server. Request and PagerRequest each replace HttpContext.Current, so the object under test
 * is created after the matching call.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using ICore;
using Xunit;

public class WebTests
{
    // Mono 在宿主之外：HttpCookie 读取 system.web 配置需要应用程序的虚拟路径
    static WebTests()
    {
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
        AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
    }

    public static HttpContext Request(string query)
    {
        return HttpContext.Current = new HttpContext(new HttpRequest("Default.aspx", "http://localhost/Default.aspx?" + query, query), new HttpResponse(new StringWriter()));
    }

    static void PagerRequest(string query)
    {
        HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/list", AppDomain.CurrentDomain.BaseDirectory, "Default.aspx", query, new StringWriter()));
    }

    [Fact]
    public void PagerLinks()
    {
        PagerRequest("city=bj&pn=3&star=5");
        // 95 items at 10 per page give 10 pages. Links keep the other query values, drop pn and
        // append it last; the current page is plain text.
        var pager = new IPageJumper(10, 95);
        Assert.Equal(3, pager.PageNumber);
        Assert.Equal(10, pager.PageCount);
        string html = pager.GetJumper();
        string url = "/list/Default.aspx?city=bj&star=5&";
        Assert.StartsWith("<div class=\"pg\"><a href=\"" + url + "pn=1\">首页</a>&nbsp;<a href=\"" + url + "pn=2\">上一页</a>", html);
        Assert.Contains("&nbsp;3&nbsp;<a href=\"" + url + "pn=4\">4</a>", html);
        Assert.EndsWith("<a href=\"" + url + "pn=4\">下一页</a>&nbsp;<a href=\"" + url + "pn=10\">尾页</a></div>", html);

        // Asking for page 99 of 10 shows page 10 as current, with no next link.
        html = new IPageJumper().GetJumper(99, 10, 95);
        Assert.DoesNotContain("下一页", html);
        Assert.Contains("首页", html);
        Assert.Contains("&nbsp;10&nbsp;</div>", html);

        PagerRequest("q=a%22%3eb&pn=2");
        // Query values stay percent-encoded as received, so the quote and > never appear raw in
        // the href.
        Assert.Contains("<a href=\"/list/Default.aspx?q=a%22%3eb&pn=1\">", new IPageJumper(10, 25).GetJumper());

        PagerRequest("");
        html = new IPageJumper(1, 10, 25).GetJumper();
        Assert.StartsWith("<div class=\"pg\">1&nbsp;<a href=\"/list/Default.aspx?pn=2\">2</a>", html);
        Assert.DoesNotContain("首页", html);
        // Ten items at ten per page make a single page, which gives no links.
        Assert.Equal(string.Empty, new IPageJumper().GetJumper(10, 10));
    }

    [Fact]
    public void CaptchaCookieAndJpeg()
    {
        Request("");
        var response = HttpContext.Current.Response;
        var body = new MemoryStream();
        // The filter catches the body, and Flush pushes the JPEG through it.
        response.Filter = body;
        new IRandomCode().GetValidateCode();
        response.Flush();
        string code = response.Cookies["rnd"].Value;
        Assert.Matches("^[2-9A-HJ-NP-Z]{4}$", code);
        Assert.Equal("image/jpeg", response.ContentType);
        byte[] jpeg = body.ToArray();
        Assert.True(jpeg.Length > 100);
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });
    }
}
