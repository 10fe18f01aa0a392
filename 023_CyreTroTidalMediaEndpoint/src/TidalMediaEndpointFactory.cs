/*
 * Builds a Tidal media endpoint asynchronously. Create starts a login, then moves onto the
 * watchable thread. There it either reports the failure or builds a session, a client and the
 * endpoint from the stored dependencies. The constructor only stores those dependencies, which
 * every created endpoint shares.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    public class TidalMediaEndpointFactory : IStreamingServiceMediaEndpointFactory
    {
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly Func<String[], ILocalisation> iLocalisation;
        private readonly meldaTo.ILog iLog;
        private readonly IStreamingServiceAuthenticator<TidalCredentials> iAuthenticator;
        private readonly TidalSessionOptions iOptions;

        private readonly IRestApi iRestApi;

        public TidalMediaEndpointFactory(IStreamingServiceAuthenticator<TidalCredentials> aAuthenticator, ITagManager aTagManager, IWatchableThread aWatchableThread, Func<String[], ILocalisation> aLocalisation, meldaTo.ILog aLog, IRestApi aRestApi, TidalSessionOptions aOptions)
        {
            iAuthenticator = aAuthenticator;
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iLocalisation  = aLocalisation;
            iLog = aLog;
            iRestApi = aRestApi;
            iOptions = aOptions;
        }

        /// <summary>
        /// Neither callback fires once the token is cancelled. The continuation is skipped for a
        /// cancelled login task, or when the token is cancelled before it starts. Each scheduled
        /// action checks the token again, because cancellation can also arrive after scheduling.
        /// </summary>
        public void Create(CancellationToken aCancellationToken, Action<IStreamingServiceMediaEndpoint> aCallback, Action<Exception> aError)
        {
            iAuthenticator.Login(aCancellationToken)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        iWatchableThread.Schedule(() =>
                        {
                            if (!aCancellationToken.IsCancellationRequested)
                            {
                                // t.Exception is an AggregateException, and only its first inner
                                // exception is passed to aError.
                                aError(t.Exception.InnerException);
                            }
                        });
                        return;
                    }

                    iWatchableThread.Schedule(() =>
                    {
                        if (aCancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        // t.Result holds the credentials from the login. Reading it does not throw
                        // here, because the faulted case returned earlier and cancelled tasks
                        // never reach this continuation.
                        var session = new TidalSession(iRestApi, t.Result, iAuthenticator);
                        var client = new TidalClient(session, iOptions);
                        aCallback(new TidalMediaEndpoint(iTagManager, iWatchableThread, iOptions, client, iLocalisation, iLog));
                    });
                }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            }
    }
}
