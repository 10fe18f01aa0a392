/*
 * Polls a news feed endpoint on a timer and passes changed campaign lists to a callback on a
 * watched thread. The constructor builds a Poller whose task downloads the feed for the current
 * culture name and the given version. A continuation then checks the result against the previous
 * download and decides whether to call back. lastDownload is the state shared between polls; it is
 * cleared on a failure or a null result, and the callback then gets an empty list. Start, Stop and
 * Check forward to the poller, and disposal releases both the poller and the endpoint.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;

namespace cyneLix
{
    public class NewsfeedChecker : INewsfeedChecker, IPoller
    {
        private readonly ILog log;
        private readonly Poller poller;
        private readonly INewsfeedEndpoint endpoint;
        private readonly NewsFeedComparitor comparer;

        /// <summary>
        /// Last feed handed to the callback, compared with each new download so that an unchanged
        /// feed causes no callback; set to null after an error or a null result.
        /// </summary>
        private NewsFeed lastDownload;

        public NewsfeedChecker(IWatchableThread thread,
            INewsfeedEndpoint endpoint,
            TimeSpan pollerTimeout,
            uint version,
            ILog log,
            Action<IEnumerable<Campaign>> callback)
        {
            this.log = log;
            this.endpoint = endpoint;
            comparer = new NewsFeedComparitor();

            poller = new Poller(pollerTimeout,
                createTimer: a => new WatchableTimer(thread, a),
                task: (token) =>
                {
                    // Read on every poll, so a change of the current culture takes effect at the
                    // next download.
                    var locale = CultureInfo.CurrentCulture.Name;

                    return endpoint.DownloadJson(locale, version, token)
                                   .ContinueWith(t =>
                                   {
                                       // Stays empty on a fault or a null result, so the callback
                                       // receives an empty list instead of the previous campaigns.
                                       IEnumerable<Campaign> campagins = new Campaign[0];

                                       if (t.IsFaulted)
                                       {
                                           lastDownload = null;
                                           this.ReportFeedError(t.Exception.GetBaseException());
                                       }
                                       else if (t.Result == null)
                                       {
                                           lastDownload = null;
                                       }
                                       else
                                       {
                                           var downloadedFeed = t.Result;

                                           // A feed whose Campaigns is null, or one the comparer
                                           // finds equal to lastDownload, ends the continuation
                                           // here without scheduling the callback, and
                                           // lastDownload keeps its value.
                                           if (downloadedFeed != null &&
                                               downloadedFeed.Campaigns != null &&
                                               !comparer.Equals(lastDownload, downloadedFeed))
                                           {
                                               lastDownload = downloadedFeed;
                                               campagins = downloadedFeed.Campaigns;
                                           }
                                           else
                                           {
                                               return;
                                           }
                                       }
                                       
                                       // The callback runs on the watched thread, and is skipped
                                       // if the poll's token was cancelled between the download
                                       // finishing and the scheduled action running.
                                       thread.Schedule(() =>
                                       {
                                           if(!token.IsCancellationRequested)
                                           {
                                               callback.Invoke(campagins);
                                           }

                                       });                                       
                                       
                                   }, token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
                });
        }


        public void Check()
        {
            poller.Check();
        }

        public void Start()
        {
            poller.Start();
        }

        public void Stop()
        {
            poller.Stop();
        }

        /// <summary>
        /// HTTP failures and JSON parse failures are logged with just their message; any other
        /// exception gets a generic message with the exception passed as a format argument.
        /// </summary>
        private void ReportFeedError(Exception ex)
        {
            var httpEx = ex as HttpRequestException;

            if (httpEx != null)
            {
                log.Write("Failed to download Newsfeed ~ ({0})", httpEx.Message);
                return;
            }

            var jsEx = ex as JsonException;

            if (jsEx != null)
            {
                log.Write("Failed to parse Newsfeed ~ {0}", jsEx.Message);
                return;
            }

            log.Write("Error getting news feed.", ex);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The poller and the endpoint are disposed only when disposing is true; with false nothing
        /// is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.poller.Dispose();
                this.endpoint.Dispose();
            }
        }
    }
}
