/*
 * Polls an HTTP endpoint on a period and runs a fail action after repeated errors, and it also
 * serves the page that those polls fetch. Start arms a one-shot timer. TimerExpired asks the URI
 * handler for an address and starts an asynchronous download. DownloadComplete counts consecutive
 * errors and re-arms the timer. Going past the failure limit sets a permanent failed state and
 * runs the fail actions. HandleRequest answers the watchdog document with a small HTML page that
 * holds a rising counter, and one lock guards all shared state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Http
{
    public class HttpWatchdog : IHttpWatchdog, IDisposable
    {
        /// <summary>
        /// The number of consecutive failed downloads allowed before failing: the error count goes
        /// 1, 2, 3, and the third error in a row is the first to exceed 2.
        /// </summary>
        private const uint kMaxFailures = 2;

        private const string kWatchdogDocument = "watchdog.html";

        private readonly Func<IEnumerable<string>, string> iUriHandler;
        private Action iFailAction;
        private readonly int iPeriod;
        private readonly IEnumerable<string> iPath;
        private readonly Encoding iEncoding;
        private readonly WebClient iClient;
        /// <summary>
        /// Guards every mutable field and serializes timer ticks, download completions, Start, Stop
        /// and Attach.
        /// </summary>
        private readonly object iLock;
        private readonly Timer iTimer;
        private bool iStarted;
        /// <summary>
        /// Holds the next value served in the watchdog page. In the default unchecked context it
        /// wraps to 0 after uint.MaxValue.
        /// </summary>
        private uint iCount;
        /// <summary>
        /// Only DownloadComplete sets this, and this class never clears it, so Start and
        /// TimerExpired do nothing after a failure.
        /// </summary>
        private bool iFailed;
        private uint iFailures;

        public HttpWatchdog(Func<IEnumerable<string>, string> aUriHandler, Action aFailAction, int aPeriod, IEnumerable<string> aPath)
        {
            iUriHandler = aUriHandler;
            iFailAction = aFailAction;
            iPeriod = aPeriod;
            // The fetched path is the caller's segments followed by the watchdog document, so a
            // base of ["a"] gives ["a", "watchdog.html"].
            iPath = aPath.Concat(new string[] { kWatchdogDocument });
            iEncoding = new UTF8Encoding(false);

            iClient = new WebClient
            {
                Encoding = iEncoding
            };
            iClient.DownloadStringCompleted += DownloadComplete;

            iStarted = false;
            iCount = 0;
            iFailed = false;
            iFailures = 0;
            iLock = new object();
            iTimer = new Timer(TimerExpired);
        }

        /// <summary>
        /// Re-arms the one-shot timer only after a download ends, so the next download starts only
        /// after this one and the single WebClient never has two requests in flight.
        /// </summary>
        private void DownloadComplete(object aObj, DownloadStringCompletedEventArgs aArgs)
        {
            lock (iLock)
            {
                // Don't continue with the timer if stopped.
                if (!iStarted)
                {
                    return;
                }

                // Failures are only counted while not already in a fail state.
                if (aArgs.Error != null && !iFailed && ++iFailures > kMaxFailures)
                {
                    // With kMaxFailures at 2, three erroring downloads in a row reach this point.
                    // The timer is not re-armed, so polling ends.
                    iFailed = true;
                    iFailAction();
                    return;
                }

                if (aArgs.Error == null)
                {
                    // A success resets the run, so only consecutive errors count toward the limit.
                    iFailures = 0;
                }

                // This is one-shot: the timer is due after iPeriod milliseconds, and a period of
                // -1 means it does not repeat.
                iTimer.Change(iPeriod, -1);
            }
        }

        /// <summary>
        /// Adds an action to run, with the one given at construction, when the watchdog fails.
        /// </summary>
        public void Attach(Action aFailAction)
        {
            lock (iLock)
            {
                iFailAction += aFailAction;
            }
        }

        public void Start()
        {
            lock (iLock)
            {
                // Once the watchdog has failed, Start does nothing, so a failed watchdog cannot be
                // restarted.
                if (!iFailed)
                {
                    iStarted = true;
                    // Start timer.
                    iTimer.Change(iPeriod, -1);
                }
            }
        }

        public void Stop()
        {
            lock (iLock)
            {
                iStarted = false;
                // A due time of -1 disarms the timer. A download already in flight still
                // completes, but DownloadComplete sees iStarted false and does not re-arm.
                iTimer.Change(-1, -1);
            }
        }

        /// <summary>
        /// Serves the page only when the path is exactly the single segment watchdog.html. Any
        /// other path returns null instead of a task.
        /// </summary>
        public Task HandleRequest(IHttpEnvironment aEnvironment)
        {
            if (aEnvironment.Path.Count() == 1 && aEnvironment.Path.First() == kWatchdogDocument)
            {
                return Task.Factory.StartNew(() =>
                {
                    var requestStream = aEnvironment.RequestBody();
                    var responseHeaders = aEnvironment.ResponseHeaders();
                    var responseStream = aEnvironment.ResponseBody();

                    requestStream.Flush();

                    // Each request takes the next counter value, so successive bodies show 0, 1, 2
                    // and so on.
                    var responseBody = string.Format("<html><head></head><body>{0}</body></html>", GetNextCount());
                    // The body holds only ASCII characters, so its character count equals its
                    // UTF-8 byte count.
                    responseHeaders["Content-Length"] = new string[] { responseBody.Length.ToString() };
                    responseHeaders["Content-Type"] = new string[] { "text/html" };

                    using (var writer = new StreamWriter(responseStream, iEncoding))
                    {
                        try
                        {
                            writer.Write(responseBody);
                        }
                        catch
                        {
                            // A write failure ends the task quietly. The using block still
                            // disposes the writer, which also closes the response stream.
                            return;
                        }
                    }
                });
            }

            return null;
        }

        private uint GetNextCount()
        {
            uint val;
            lock (iLock)
            {
                val = iCount++;
            }
            return val;
        }

        private void TimerExpired(object aState)
        {
            lock (iLock)
            {
                if (!iFailed)
                {
                    var uri = iUriHandler(iPath);
                    if (uri != null)
                    {
                        try
                        {
                            iClient.DownloadStringAsync(new Uri(uri));
                        }
                        catch
                        {
                            // Starting the download threw, for example from a malformed URI
                            // string, so no completion will arrive. The timer is re-armed here to
                            // keep polling.
                            iTimer.Change(iPeriod, -1);
                        }
                    }
                    else
                    {
                        // With no URI to poll, the failure run is reset and no download starts on
                        // this tick.
                        iFailures = 0;
                    }
                }
            }
        }

        public void Dispose()
        {
            Stop();
            using (var manualEvent = new ManualResetEvent(false))
            {
                // Timer.Dispose(WaitHandle) signals once queued callbacks finish. Waiting on it
                // means no TimerExpired runs after Dispose returns.
                iTimer.Dispose(manualEvent);
                manualEvent.WaitOne();
            }
        }

    }
}
