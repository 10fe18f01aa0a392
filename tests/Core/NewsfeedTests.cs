/*
 * Builds NewsfeedManager on the simulated house's thread, with the store handed over through
 * WithStore, and checks that the feed's campaign 101 reaches the store as two news articles with
 * their links. The test class itself is the ISystemInfo given to the manager and reports Android
 * as the platform.
 */
using System.Linq;
using bravarex.Core.Settings.Newsfeed;
using cyneLix;
using CyreTro.Xen;
using Servers;
using Tests.Clients;
using Xunit;

namespace Tests.Core
{
    /// <summary>NewsfeedManager, built as App builds it on the simulated house, puts the stand-in feed's campaigns for the house into the store.</summary>
    [Collection("App")]
    public class NewsfeedTests : ISystemInfo
    {
        public EPlatform Platform => EPlatform.Android;

        [Fact]
        public void CampaignsForTheHouseReachTheStore()
        {
            using (var server = new NewsfeedServer())
            using (var house = new SimulatedHouse())
            using (var files = new AppFiles())
            using (var settings = files.OpenSettings())
            {
                var store = AppFiles.Store(settings);
                var endpoint = new NewsfeedEndpoint(NewsfeedEndpoint.DefaultFeedLocationDebug("Bravarex"), new LoopbackClients(server));
                // The manager is created on the house thread, and it is disposed on that same
                // thread at the end of the test.
                var manager = house.On(() => AppFiles.WithStore(store, () => new NewsfeedManager(house.Thread, house.House, this, endpoint, house.Log)));

                // The articles arrive asynchronously, so the count is polled on the house thread
                // until it reaches two.
                house.WaitFor(() => store.GetState().Settings.Newsfeed.NewsArticles.Count() == 2);
                var articles = store.GetState().Settings.Newsfeed.NewsArticles;
                Assert.All(articles, a => Assert.Equal(101u, a.Id));
                Assert.Equal(new[] { "https://www.vendor.example/news/firmware", "https://www.vendor.example/news/klimax" }, articles.Select(a => a.Uri));
                house.Thread.Execute(manager.Dispose);
            }
        }
    }
}
