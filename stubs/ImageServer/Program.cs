// 图片服务器 img.travelsite.example 的替身（stand-in）：站点把它设为 HTTP 代理来访问。
// FileUp.aspx?furl= 从站点本身取回文件并存入目录；Filedel.aspx?furl= 删除；其他路径返回存储的文件。
// 设置：--Key 上传密钥，--Site 站点地址（www./admin.travelsite.example 的文件从这里取），--Folder 存储目录，--urls 监听地址
var app = WebApplication.Create(args);
string key = app.Configuration["Key"], site = app.Configuration["Site"].TrimEnd('/');
string folder = Path.GetFullPath(app.Configuration["Folder"]);
var http = new HttpClient();

string Stored(string path) => Path.Combine(folder, Uri.UnescapeDataString(path).TrimStart('/'));

app.MapGet("/FileUp.aspx", async (HttpRequest request) =>
{
    if (request.Headers["uperkey"] != key) return "密钥错误";
    var furl = new Uri(request.Query["furl"]);
    try
    {
        byte[] data = await http.GetByteArrayAsync(site + furl.PathAndQuery);
        string file = Stored(furl.AbsolutePath);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        await File.WriteAllBytesAsync(file, data);
        return "1";
    }
    catch (HttpRequestException ex)
    {
        return ex.Message;
    }
});

app.MapGet("/Filedel.aspx", (HttpRequest request) =>
{
    string file = Stored(request.Query["furl"]);
    if (request.Headers["uperkey"] != key || !File.Exists(file)) return "0";
    File.Delete(file);
    return "1";
});

app.MapGet("/{**path}", (string path) => File.Exists(path = Stored(path)) ? Results.File(path) : Results.NotFound());

app.Run();
