// Stand-in of the vendor's ohAutoUpdate library: reads the product's update feed at start and hourly after, and
// tells when a release newer than the running version, of a quality the app accepts, comes or goes. A host stand-in
// may set Handler to route the request.
// Feed: {"releases": [{"version": "1.2.3", "quality": "Stable1", "notes": ["..."]}]}
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using CyreTro.Xen;
using meldaTo;
using ohAutoUpdate.Interfaces;

namespace ohAutoUpdate
{
    public class AutoUpdate : IAutoUpdate, IDisposable
    {
        private static readonly HttpMessageHandler iDefaultHandler = new HttpClientHandler();
        private static readonly TimeSpan kPeriod = TimeSpan.FromHours(1);
        private readonly ILog iLog;
        private readonly Version iVersion;
        private readonly string iFeedLocation;
        private readonly EReleaseQuality iAcceptedQuality;
        private readonly CancellationTokenSource iCancel = new CancellationTokenSource();
        private Timer iTimer;
        private string iReported;

        public AutoUpdate(IFileSystem aFileSystem, ILog aLog, ISystemExtendedInfo aSystemInfo, IFrameworkRuntime aFrameworkRuntime, IHttpUtility aHttpUtility,
            EReleaseQuality aQuality, Version aVersion, string aProduct, string aFeedLocation, EReleaseQuality aAcceptedQuality)
        {
            iLog = aLog;
            iVersion = Full(aVersion);
            iFeedLocation = aFeedLocation;
            iAcceptedQuality = aAcceptedQuality;
        }

        public static string DefaultFeedLocation(string aProduct)
        {
            return "https://updates.vendor.example/" + Uri.EscapeDataString(aProduct) + "/feed.json";
        }

        public static HttpMessageHandler Handler { get; set; }

        public event EventHandler<EventArgsUpdateAvailability> EventUpdateAvailabilityChanged;

        public void Start()
        {
            iTimer = new Timer(_ => Check(), null, TimeSpan.Zero, kPeriod);
        }

        public void Dispose()
        {
            iTimer?.Dispose();
            iCancel.Cancel();
        }

        private async void Check()
        {
            Feed feed;
            try
            {
                using (var client = new HttpClient(Handler ?? iDefaultHandler, false))
                {
                    feed = await client.GetFromJsonAsync<Feed>(iFeedLocation, iCancel.Token);
                }
            }
            catch (Exception e)
            {
                iLog.Write("Update feed " + iFeedLocation + " not read: " + e.Message);
                return;
            }
            var newest = (feed?.Releases ?? new List<Release>())
                .Where(r => Enum.TryParse(r.Quality, out EReleaseQuality q) && (q & iAcceptedQuality) != 0)
                .Where(r => System.Version.TryParse(r.Version, out var v) && Full(v) > iVersion)
                .OrderByDescending(r => Full(System.Version.Parse(r.Version)))
                .FirstOrDefault();
            var reported = newest?.Version ?? string.Empty;
            if (reported != iReported && !iCancel.IsCancellationRequested)
            {
                iReported = reported;
                EventUpdateAvailabilityChanged?.Invoke(this, new EventArgsUpdateAvailability(newest != null,
                    newest == null ? null : new UpdateInfo(newest.Version, newest.Notes ?? new List<string>())));
            }
        }

        // 1.2 and 1.2.0.0 are the same version.
        private static Version Full(Version aVersion)
        {
            return new Version(aVersion.Major, aVersion.Minor, Math.Max(aVersion.Build, 0), Math.Max(aVersion.Revision, 0));
        }

        private class Feed
        {
            public List<Release> Releases { get; set; }
        }

        private class Release
        {
            public string Version { get; set; }
            public string Quality { get; set; }
            public List<string> Notes { get; set; }
        }
    }
}
