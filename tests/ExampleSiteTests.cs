/*
 * Runs end-to-end checks against the example site on port 8080. ExampleSite is a class fixture, so
 * all tests share one running site. The process starts in a field initializer, the constructor
 * blocks until the page answers, and Dispose stops it.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using IDbSource;
using Xunit;

// 测试用：启动 example/run（两个替身、fastcgi-mono-server4 与 nginx），等站点可用，测试结束后以 SIGTERM 停止
public class ExampleSite : IDisposable
{
    public const string Url = "http://127.0.0.1:8080/Default.aspx";
    public static readonly string SiteDir = Path.Combine(SqlServerStandIn.Root, "example");
    readonly Process process = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(SiteDir, "run") + "\"") { UseShellExecute = false });

    public ExampleSite()
    {
        // Polls every 500 ms. A WebException is rethrown only after 180 seconds or once the script
        // has exited, so a start that dies fails at once.
        for (var end = DateTime.Now.AddSeconds(180); ; System.Threading.Thread.Sleep(500))
        {
            try { new WebClient().DownloadString(Url); return; }
            catch (WebException) { if (DateTime.Now > end || process.HasExited) throw; }
        }
    }

    public void Dispose()
    {
        Process.Start("kill", "-TERM " + process.Id).WaitForExit();
        process.WaitForExit(30000);
    }
}

public class ExampleSiteTests : IClassFixture<ExampleSite>
{
    static string Post(NameValueCollection form)
    {
        return Encoding.UTF8.GetString(new WebClient().UploadValues(ExampleSite.Url, form));
    }

    static string Upload(string file)
    {
        return Encoding.UTF8.GetString(new WebClient().UploadFile(ExampleSite.Url, file));
    }

    [Fact]
    public void UploadCopyBackDelete()
    {
        string jpg = PicerTests.Draw(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg"), 300, 200, Color.Orange, ImageFormat.Jpeg);
        // The success message carries the stored path, relative to the hotel folder: four numeric
        // segments ending in .jpg.
        Match saved = Regex.Match(Upload(jpg), "上传成功：(\\d+/\\d+/\\d+/\\d+\\.jpg)");
        Assert.True(saved.Success);
        string path = saved.Groups[1].Value;
        string stored = Path.Combine(ExampleSite.SiteDir, ".state/images/hotel", path);
        string local = Path.Combine(ExampleSite.SiteDir, "hotel", path);
        Assert.Equal(File.ReadAllBytes(jpg), File.ReadAllBytes(stored));
        // Right after upload the bytes sit only in .state/images/hotel and not yet in the site's
        // own hotel folder.
        Assert.False(File.Exists(local));

        string txt = Path.ChangeExtension(jpg, ".txt");
        File.WriteAllText(txt, "not a picture");
        Assert.Contains("上传失败：不允许上传此类型的文件", Upload(txt));

        // Posting copy with the image-host URL makes the site bring the file into its local hotel
        // folder. Two thumbnails, 135x71 and 200x130, are expected beside it.
        Assert.Contains("复制成功", Post(new NameValueCollection { { "copy", "http://img.travelsite.example/hotel/" + path } }));
        Assert.Equal(File.ReadAllBytes(jpg), File.ReadAllBytes(local));
        using (var small = Image.FromFile(ICore.IPicer.GetPicSmallName(local))) Assert.Equal(new Size(135, 71), small.Size);
        using (var smalls = Image.FromFile(ICore.IPicer.GetPicSmallNames(local))) Assert.Equal(new Size(200, 130), smalls.Size);

        Assert.Contains("删除：True", Post(new NameValueCollection { { "del", path } }));
        Assert.False(File.Exists(stored));
        // Deleting the same path again must report False once the stored file is gone.
        Assert.Contains("删除：False", Post(new NameValueCollection { { "del", path } }));
    }

    [Fact]
    public void Captcha()
    {
        var client = new WebClient();
        byte[] body = client.DownloadData("http://127.0.0.1:8080/Code.aspx");
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { body[0], body[1] });
        Assert.Matches("rnd=[2-9A-HJ-NP-Z]{4};", client.ResponseHeaders["Set-Cookie"]);
    }

    [Fact]
    public void MembersFromWebConfig()
    {
        string uid = "会员" + Guid.NewGuid().ToString("N").Substring(0, 8);
        // Writes the member straight into the database on port 1433. The GUID part keeps names
        // from colliding across runs.
        new UPublic("Data Source=127.0.0.1,1433;User ID=sa;Password=x").ExecuteSql("insert into T_U_IndividualMembers values ('" + uid + "', 'pw')");
        var client = new WebClient { Encoding = Encoding.UTF8 };
        client.Headers.Add(HttpRequestHeader.Cookie, "ZenvetoUser=uid=" + ICore.IChecking.StrToUrl(uid) + "&pwd=pw");
        string page = client.DownloadString(ExampleSite.Url);
        Assert.Contains(uid + "<br />", page);
        Assert.Contains("Uid: " + uid + ", ChkIsPost: True", page);
    }
}
