/*
 * Checks that AppUpdateManager, built on an AutoUpdate whose static HTTP handler is pointed at a
 * local update feed, writes the feed's newer release into the store's AppUpdate settings. Because
 * AutoUpdate.Handler is static, the test saves it first and restores it in finally. The App
 * collection keeps xUnit from running it in parallel with the other tests that change such shared
 * state.
 */
using System;
using System.Diagnostics;
using System.Threading;
using bravarex.Core.Settings.AppUpdate;
using CyreTro.Xen;
using ohAutoUpdate;
using Servers;
using Xunit;

namespace Tests.Core
{
    /// <summary>The app-update manager, on App's auto-updater, reports a newer release the update feed publishes.</summary>
    [Collection("App")]
    public class AppUpdateTests
    {
        [Fact]
        public void NewerReleaseOnTheFeedIsReported()
        {
            var handler = AutoUpdate.Handler;
            using (var server = new UpdateFeedServer())
            using (var files = new AppFiles())
            using (var settings = files.OpenSettings())
            {
                AutoUpdate.Handler = new LoopbackRedirectHandler(server);
                try
                {
                    server.Publish("bravarex", "1.1.0", "Stable1", "Radio presets on the Browse tab.");
                    var store = AppFiles.Store(settings);
                    // The running version 1.0.0 is below the published 1.1.0, and both the app and
                    // the feed entry use Stable1, so the entry is expected to count as an update.
                    var autoUpdate = new AutoUpdate(files, new meldaTo.Log(), null, null, null, EReleaseQuality.Stable1, new Version(1, 0, 0), "bravarex",
                        AutoUpdate.DefaultFeedLocation("bravarex"), EReleaseQuality.Stable1);
                    using (autoUpdate)
                    using (AppFiles.WithStore(store, () => new AppUpdateManager(autoUpdate)))
                    {
                        autoUpdate.Start();

                        var clock = Stopwatch.StartNew();
                        // The update arrives asynchronously after Start, so the store is polled
                        // every 10 ms for up to 5 seconds.
                        while (!store.GetState().Settings.AppUpdate.Available)
                        {
                            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(5), "timed out");
                            Thread.Sleep(10);
                        }
                        Assert.Equal("1.1.0", store.GetState().Settings.AppUpdate.Version);
                        Assert.Equal(new[] { "Radio presets on the Browse tab." }, store.GetState().Settings.AppUpdate.Notes);
                    }
                }
                finally
                {
                    AutoUpdate.Handler = handler;
                }
            }
        }
    }
}
