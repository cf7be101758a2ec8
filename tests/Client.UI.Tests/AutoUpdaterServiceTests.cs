/*
 * Starts a local HTTP update server and checks that AutoUpdaterService, given a version-check URL,
 * downloads the installer that the reply names into the temp folder. The version request gets back
 * a version one major number above the entry assembly's, with a download path built from the
 * query's UserName and Booth. Every other path gets the Booth value as its body, so the text of
 * the saved file shows which request fetched it.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Shared.WPF.Services;

namespace Client.UI.Tests;

public class AutoUpdaterServiceTests
{
    [Fact]
    public async Task DownloadsTheInstallerOfANewerVersion()
    {
        // Binding to port 0 lets the system pick a free port. Stopping the listener frees that
        // port for HttpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // The update server: the version check names an installer after the user; the installer's
        // body is the booth it was asked for.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var query = context.Request.QueryString;
                // Major + 1 makes the offered version newer than the running one, whatever that
                // version is.
                var current = Assembly.GetEntryAssembly()!.GetName().Version!;
                var body = context.Request.Url!.AbsolutePath == "/api/Version/GetVersion"
                    ? $"{{\"Version\":\"{current.Major + 1}.0.0.0\",\"DownloadUrl\":\"/setup/{query["UserName"]}.msi?Booth={query["Booth"]}\"}}"
                    : query["Booth"];
                var bytes = Encoding.UTF8.GetBytes(body);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
        // A fresh GUID as the user name gives each run its own installer file name.
        var user = Guid.NewGuid().ToString("N");

        await new AutoUpdaterService().CheckForUpdatesAsync($"http://127.0.0.1:{port}/api/Version/GetVersion?UserName={user}&Booth=B7");

        // The installer is expected in the temp folder under the user-named file from the download
        // path, and it is deleted after the check.
        var installer = Path.Combine(Path.GetTempPath(), user + ".msi");
        Assert.Equal("B7", File.ReadAllText(installer));
        File.Delete(installer);
    }
}
