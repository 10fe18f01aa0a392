/*
 * Builds a Qobuz media endpoint asynchronously by logging in through the authenticator, then
 * wrapping the login result in a session and client factory and passing a new endpoint to the
 * caller. The success and failure outcomes are both handed to the watchable thread, and neither
 * callback runs once the token is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;


using meldaTo;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Qobuz.Client;

namespace CyreTro.Qobuz.MediaEndpoint
{
    public class QobuzMediaEndpointFactory : IStreamingServiceMediaEndpointFactory
    {
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly Func<string[], ILocalisation> iLocalisation;
        private readonly ILog iLog;
        private readonly IStreamingServiceAuthenticator<QobuzCredentials> iAuthenticator;
        private readonly QobuzSessionOptions iOptions;
        private readonly IRestApi iRestApi;

        public QobuzMediaEndpointFactory(IStreamingServiceAuthenticator<QobuzCredentials> aAuthenticator, ITagManager aTagManager,
            IWatchableThread aWatchableThread, Func<string[], ILocalisation> aLocalisation, ILog aLog, IRestApi aRestApi, QobuzSessionOptions aOptions)
        {
            iAuthenticator = aAuthenticator;
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iLocalisation = aLocalisation;
            iLog = aLog;
            iRestApi = aRestApi;
            iOptions = aOptions;
        }

        /// <summary>
        /// Returns at once. At most one of aCallback or aError runs later, on the watchable thread.
        /// </summary>
        public void Create(CancellationToken aCancellationToken, Action<IStreamingServiceMediaEndpoint> aCallback, Action<Exception> aError)
        {
            iAuthenticator.Login(aCancellationToken).ContinueWith(t =>
            {
                if (!t.IsFaulted)
                {
                    iWatchableThread.Schedule(() =>
                    {
                        // Checked again because cancellation may arrive between login finishing
                        // and the scheduled action running.
                        if (!aCancellationToken.IsCancellationRequested)
                        {
                            var session = new QobuzSession(iRestApi, iOptions.ApplicationToken, t.Result, iAuthenticator);
                            var factory = new QobuzClientFactory(session);
                            aCallback(new QobuzMediaEndpoint(iTagManager, iWatchableThread, factory, iLocalisation, iLog));
                        }
                    });
                }
                else
                {
                    iWatchableThread.Schedule(() =>
                    {
                        if (!aCancellationToken.IsCancellationRequested)
                        {
                            // A faulted task wraps its failure in an AggregateException, so the
                            // inner exception is passed on.
                            aError(t.Exception.InnerException);
                        };
                    });
                }
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }
    }
}
