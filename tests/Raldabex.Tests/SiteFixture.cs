/*
 * Builds the project in Release, copies the Site folder into a fresh temp directory without its
 * .db files or Attach folders, points the copy's Web.config at a free loopback port, and runs
 * start.sh with SITE set to that copy. The constructor then polls the home page until the footer
 * text appears, and logs in an admin Browser. Tests in the "Site" collection share that Browser.
 * Dispose kills the process tree and deletes the copied directory.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Raldabex.Tests;

/// <summary>在新数据库的网站副本上，用 start.sh 在空闲端口启动网站。</summary>
public sealed class SiteFixture : IDisposable
{
    public string Root { get; }
    public string SiteDir { get; }
    public string BaseUrl { get; }
    public Browser Admin { get; }
    private readonly Process process;

    public SiteFixture()
    {
        Root = FindRoot();
        Run("dotnet", "build Raldabex.csproj -c Release");
        // The "N" format gives 32 hex digits with no dashes, so each fixture gets its own
        // directory.
        SiteDir = Path.Combine(Path.GetTempPath(), "raldabex-" + Guid.NewGuid().ToString("N"));
        Copy(Path.Combine(Root, "Site"), SiteDir);
        int port = FreePort();
        BaseUrl = "http://127.0.0.1:" + port;
        string config = Path.Combine(SiteDir, "Web.config");
        // Rewrites the one address written in the copied Web.config so that it names the port
        // chosen above.
        File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:8080/", BaseUrl + "/"));
        var start = new ProcessStartInfo("bash", $"start.sh {port}") { WorkingDirectory = Root, RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["SITE"] = SiteDir;
        process = Process.Start(start);
        // The empty handlers, together with BeginOutputReadLine and BeginErrorReadLine, keep the
        // redirected streams drained, so the child never blocks on a full pipe.
        process.OutputDataReceived += (s, e) => { };
        process.ErrorDataReceived += (s, e) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        var probe = new Browser(BaseUrl);
        // Polls every 500 ms and gives up once i passes 120, which is roughly a minute, or as soon
        // as start.sh has exited.
        for (int i = 0; ; i++)
        {
            // Connection errors while the server is still starting are ignored; only the footer
            // text counts as ready.
            try { if (probe.Get("/").Contains("Powered by Raldabex")) break; } catch (HttpRequestException) { }
            if (i > 120 || process.HasExited) throw new Exception("网站没有启动");
            Thread.Sleep(500);
        }
        Admin = new Browser(BaseUrl);
        Admin.Login("admin", "admin");
    }

    /// <summary>仓库根目录（有 Raldabex.csproj 的目录）</summary>
    public static string FindRoot()
    {
        // Walks up from the test binary folder, one parent at a time, until it reaches a directory
        // holding Raldabex.csproj.
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Raldabex.csproj"))) root = Path.GetDirectoryName(root);
        return root;
    }

    public static int FreePort()
    {
        // Port 0 lets the OS pick an unused loopback port, and the listener is stopped at once so
        // the site can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private void Run(string file, string args)
    {
        var p = Process.Start(new ProcessStartInfo(file, args) { WorkingDirectory = Root, RedirectStandardOutput = true });
        // Reading stdout to the end before WaitForExit keeps a full output pipe from stalling the
        // build.
        p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        if (p.ExitCode != 0) throw new Exception(file + " " + args + " 失败");
    }

    private static void Copy(string from, string to)
    {
        // Recurses into subfolders, skipping every file ending in .db and any directory named
        // Attach at any depth.
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
            if (!file.EndsWith(".db")) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (string dir in Directory.GetDirectories(from))
            if (Path.GetFileName(dir) != "Attach") Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
    }

    public void Dispose()
    {
        // A process that is already gone or a directory that can't be removed is ignored here, so
        // it does not fail teardown.
        try { process.Kill(true); process.WaitForExit(5000); } catch (InvalidOperationException) { }
        try { Directory.Delete(SiteDir, true); } catch (IOException) { }
    }
}

/// <summary>
/// Test classes marked [Collection("Site")] share one SiteFixture instance, so they all run against
/// a single site and admin session.
/// </summary>
[CollectionDefinition("Site")]
public class SiteCollection : ICollectionFixture<SiteFixture> { }
