/*
 * Walks up from the test binary folder to the folder that holds example/start, then copies
 * example/ into a fresh temporary folder. It runs example/start with bash, passing the copy's path
 * and a free port, and puts a second free port in FASTCGI_PORT. It then calls Echo every 500 ms
 * and returns once the call succeeds, or kills the server after three minutes or when the server
 * exits. Dispose signals the server, waits for it, disposes the client and deletes the copy.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace TELTATRO.WebServiceKit.Tests;

/// <summary>
/// Copies example/ into a temporary folder and serves it there with example/start
/// on free loopback ports, until the tests are done.
/// </summary>
public sealed class ExampleSite : IDisposable
{
    readonly Process mServer;

    public string Folder { get; }
    public HttpClient Client { get; }

    public ExampleSite()
    {
        string root = AppContext.BaseDirectory;
        // GetDirectoryName returns null above the file system root, which ends the search with an
        // exception.
        while (!File.Exists(Path.Combine(root, "example", "start")))
            root = Path.GetDirectoryName(root) ?? throw new InvalidOperationException("example/start not found");

        // SetSetting rewrites web.config in this copy, so the example folder itself is never
        // changed.
        Folder = Directory.CreateTempSubdirectory("example-site-").FullName;
        string example = Path.Combine(root, "example");
        foreach (string file in Directory.GetFiles(example, "*", SearchOption.AllDirectories))
        {
            // Keeping the relative path keeps subfolders such as App_Code in the copy.
            string target = Path.Combine(Folder, Path.GetRelativePath(example, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }

        int port = FreePort();
        var start = new ProcessStartInfo("bash") { ArgumentList = { Path.Combine(example, "start"), Folder, port.ToString() } };
        start.Environment["FASTCGI_PORT"] = FreePort().ToString();
        mServer = Process.Start(start)!;
        Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/Example.asmx/") };

        // Stopwatch lives in the loop header; each failed poll sleeps 500 ms.
        for (var clock = Stopwatch.StartNew(); !Answers(); Thread.Sleep(500))
        {
            if (mServer.HasExited || clock.Elapsed > TimeSpan.FromMinutes(3))
            {
                mServer.Kill(true);
                throw new InvalidOperationException("example/start did not serve the site");
            }
        }
    }

    bool Answers()
    {
        try
        {
            // A refused connection surfaces through Result as an AggregateException and counts as
            // not answering yet.
            return Client.GetAsync("Echo").Result.IsSuccessStatusCode;
        }
        catch (AggregateException)
        {
            return false;
        }
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Port 0 lets the system choose a free port; the listener is stopped so the server can
        // bind that port.
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        // kill with no signal option sends the default terminate signal to the bash process.
        Process.Start("kill", mServer.Id.ToString()).WaitForExit();
        mServer.WaitForExit();
        Client.Dispose();
        Directory.Delete(Folder, true);
    }
}
