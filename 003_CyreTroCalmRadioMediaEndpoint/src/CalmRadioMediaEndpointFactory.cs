/*
 * Creates the Calm Radio media endpoint once the authenticator has logged in, delivering it or the
 * login error through callbacks. The login continuation runs on the default scheduler and hands
 * its work to the watchable thread. There, a client is built from the resulting credentials, the
 * two REST APIs and the artwork server, and then wrapped in the endpoint. Neither callback runs
 * once cancellation has been requested.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.CalmRadio.MediaEndpoint
{
    public class CalmRadioMediaEndpointFactory : IStreamingServiceMediaEndpointFactory
    {
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly Func<string[], ILocalisation> iLocalisation;
        private readonly meldaTo.ILog iLog;
        private readonly IStreamingServiceAuthenticator<CalmRadioCredentials> iAuthenticator;
        private readonly IRestApi iRestApi;
        private readonly IRestApi iRestApiFavourites;
        private readonly string iArtworkServer;

        public CalmRadioMediaEndpointFactory
            (IStreamingServiceAuthenticator<CalmRadioCredentials> aAuthenticator
            , ITagManager aTagManager
            , IWatchableThread aWatchableThread
            , Func<string[], ILocalisation> aLocalisation
            , meldaTo.ILog aLog
            , IRestApi aRestApi
            , IRestApi aRestApiFavourites
            , string aArtworkServer)
        {
            iAuthenticator = aAuthenticator;
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iLocalisation = aLocalisation;
            iLog = aLog;
            iRestApi = aRestApi;
            iRestApiFavourites = aRestApiFavourites;
            iArtworkServer = aArtworkServer;
        }

        public void Create(CancellationToken aCancellationToken, Action<IStreamingServiceMediaEndpoint> aCallback, Action<Exception> aError)
        {
            // The continuation takes the caller's token and runs NotOnCanceled, so a cancelled
            // login or token invokes neither callback.
            iAuthenticator.Login(aCancellationToken).ContinueWith(
                t =>
                {
                    if (!t.IsFaulted)
                    {
                        iWatchableThread.Schedule(() =>
                        {
                            // Cancellation is checked again on the watchable thread because it may
                            // have been requested between login and the scheduled work.
                            if (!aCancellationToken.IsCancellationRequested)
                            {
                                // The login result supplies the credentials; the general API comes
                                // before the favourites API in the client's arguments.
                                var client = new CalmRadioClient(t.Result, iRestApi, iRestApiFavourites, iArtworkServer);

                                aCallback(new CalmRadioMediaEndpoint(iTagManager, iWatchableThread, client, iLocalisation, iLog));
                            }
                        });
                    }
                    else
                    {
                        iWatchableThread.Schedule(() =>
                        {
                            if (!aCancellationToken.IsCancellationRequested)
                            {
                                // Only the first inner exception of the faulted task's aggregate
                                // is reported.
                                aError(t.Exception.InnerException);
                            }
                        });
                    }
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }
    }
}
