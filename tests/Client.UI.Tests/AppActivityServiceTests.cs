/*
 * Checks that AppActivityService, when told the user has been idle for two minutes, raises
 * Shutdown with logout set to true soon after Init(1).
 */
using Shared.WPF.Services;

namespace Client.UI.Tests;

public class AppActivityServiceTests
{
    [Fact]
    public async Task RaisesShutdownWithLogoutOnceTheUserIsIdlePastTheTimeout()
    {
        var shutdown = new TaskCompletionSource<bool>();
        var service = new AppActivityService { IdleTime = () => TimeSpan.FromMinutes(2) };
        service.Shutdown += logout => shutdown.TrySetResult(logout);

        service.Init(1);

        // If Shutdown never fires, WhenAny returns the five-second delay instead and the test
        // fails rather than hanging.
        Assert.Same(shutdown.Task, await Task.WhenAny(shutdown.Task, Task.Delay(5000)));
        Assert.True(await shutdown.Task);
    }
}
