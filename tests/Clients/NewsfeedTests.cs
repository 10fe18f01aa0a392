/*
 * Runs a NewsfeedChecker against a local NewsfeedServer reached through LoopbackClients, and
 * checks what the checker hands to its delivery callback. The first check delivers the two
 * published campaigns. A repeat check with nothing new delivers nothing. After a third campaign is
 * published, the next check delivers all three.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using cyneLix;
using meldaTo;
using Newtonsoft.Json.Linq;
using Servers;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.Clients
{
    public class NewsfeedTests
    {
        [Fact]
        public void CheckerDeliversOnlyNewFeeds()
        {
            using (var server = new NewsfeedServer())
            using (var thread = new TestThread())
            {
                // The checker's callback adds to this collection, so TryTake with a timeout lets
                // the test wait for a delivery and fail if none arrives.
                var delivered = new BlockingCollection<IEnumerable<Campaign>>();
                var endpoint = new NewsfeedEndpoint(NewsfeedEndpoint.DefaultFeedLocationRelease("Bravarex"), new LoopbackClients(server));
                using (var checker = new NewsfeedChecker(thread, endpoint, TimeSpan.FromDays(1), 1, new Log(), delivered.Add))
                {
                    checker.Start();
                    Assert.True(delivered.TryTake(out var campaigns, 5000));
                    Assert.Equal(new uint[] { 101, 102 }, campaigns.Select(c => c.CampaignId));
                    Assert.Equal(new[] { "All users" }, campaigns.First().Adverts.Where(a => a.Matches(new[] { " anyone", "Android" })).Select(a => a.Name));

                    checker.Check();
                    // The feed is unchanged, so no delivery is expected, and the test allows half
                    // a second for one to wrongly appear.
                    Assert.False(delivered.TryTake(out campaigns, 500));

                    server.Publish("bravarex", JObject.Parse("{version: 1, campaignId: 103, name: 'Offer', active: true, adverts: []}"));
                    checker.Check();
                    Assert.True(delivered.TryTake(out campaigns, 5000));
                    Assert.Equal(new uint[] { 101, 102, 103 }, campaigns.Select(c => c.CampaignId));
                }
            }
        }
    }
}
