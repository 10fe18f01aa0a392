/*
 * Builds TuneIn media endpoints once the authenticator has logged in. Create starts the login, and
 * a thread-pool continuation passes either a new TuneInMediaEndpoint or the login error back
 * through the watchable thread, so both callbacks run there. Neither callback runs once the token
 * is cancelled. A login task that ends cancelled skips the continuation entirely.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.TuneIn.MediaEndpoint
{
    public class TuneInMediaEndpointFactory : IStreamingServiceMediaEndpointFactory
    {
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly ILog iLog;
        private readonly IStreamingServiceAuthenticator<TuneInCredentials> iAuthenticator;
        private readonly TuneInSessionOptions iOptions;
        private readonly IRestApi iRestApi;

        public TuneInMediaEndpointFactory(IStreamingServiceAuthenticator<TuneInCredentials> aAuthenticator, ITagManager aTagManager, IWatchableThread aWatchableThread, ILog aLog, IRestApi aRestApi, TuneInSessionOptions aOptions)
        {
            iAuthenticator = aAuthenticator;
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iLog = aLog;
            iRestApi = aRestApi;
            iOptions = aOptions;
        }

        public void Create(CancellationToken aCancellationToken, Action<IStreamingServiceMediaEndpoint> aCallback, Action<Exception> aError)
        {
            // Because of NotOnCanceled, a cancelled login or a cancelled token means neither
            // aCallback nor aError is ever called.
            iAuthenticator.Login(aCancellationToken).ContinueWith((Task<TuneInCredentials> t) =>
            {
                if (!t.IsFaulted)
                {
                    iWatchableThread.Schedule(() =>
                    {
                        // Checked again on the watchable thread, since cancellation can arrive
                        // between login finishing and the scheduled action running.
                        if (!aCancellationToken.IsCancellationRequested)
                        {
                            // The session receives the access token and the full credentials
                            // object, and the client wraps that session with the options given at
                            // construction.
                            TuneInClient client = new TuneInClient(new TuneInSession(iRestApi, t.Result.AccessToken, t.Result), iOptions);
                            aCallback(new TuneInMediaEndpoint(iTagManager, iWatchableThread, client, iLog));
                        }
                    });
                    return;
                }
                iWatchableThread.Schedule(() =>
                {
                    if (!aCancellationToken.IsCancellationRequested)
                    {
                        // Reports the first inner exception of the fault rather than the
                        // AggregateException wrapper.
                        aError(t.Exception.InnerException);
                    }
                });
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }
    }
}
