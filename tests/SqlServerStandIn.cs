/*
 * Launches the SqlServer stub through dotnet on a fresh port with a temp database. It waits until
 * the port accepts connections, so ConnString works once the constructor returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// 测试用：在空闲的回环端口上启动 stubs/SqlServer（新的数据库文件，执行会员表的建表脚本），测试结束后停止
public class SqlServerStandIn : IDisposable
{
    /// <summary>
    /// Four levels up from bin/&lt;config&gt;/&lt;framework&gt;/ is the folder holding stubs and
    /// 002_IDbSource.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    readonly Process process;
    readonly string dbFile = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N") + ".db");
    public readonly string ConnString;

    public SqlServerStandIn()
    {
        int port = FreePort();
        // The parent folder's name is the build configuration, so the stub DLL comes from the same
        // configuration.
        string config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
        string dll = Path.Combine(Root, "stubs/SqlServer/bin", config, "net10.0/SqlServer.dll");
        string schema = Path.Combine(Root, "002_IDbSource/T_U_IndividualMembers.sql");
        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port {port} --db \"{dbFile}\" --schema \"{schema}\"") { UseShellExecute = false });
        ConnString = $"Data Source=127.0.0.1,{port};Initial Catalog=center;User ID=sa;Password=x;Connect Timeout=5";
        WaitForPort(port, 30);
    }

    /// <summary>
    /// Binding port 0 lets the system pick an unused port.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static void WaitForPort(int port, int seconds)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); ; Thread.Sleep(200))
        {
            try { using (new TcpClient("127.0.0.1", port)) return; }
            catch (SocketException) { if (DateTime.Now > end) throw; }
        }
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
        File.Delete(dbFile);
    }
}
