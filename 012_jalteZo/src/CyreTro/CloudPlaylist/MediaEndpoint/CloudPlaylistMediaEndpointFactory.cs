using System;
using System.Threading;
using meldaTo;
using CyreTro.CloudPlaylist.Clients;
using CyreTro.CloudPlaylist.Sessions;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.CloudPlaylist.MediaEndpoint
{
    /// <summary>Builds the cloud playlist endpoint over the given REST api (already pointed at the options' base URI) and token.</summary>
    public class CloudPlaylistMediaEndpointFactory : ICloudPlaylistMediaEndpointFactory
    {
        private readonly CloudPlaylistAccessToken accessToken;
        private readonly ITagManager tagManager;
        private readonly IWatchableThread watchableThread;
        private readonly Func<string[], ILocalisation> localisation;
        private readonly ILog log;
        private readonly IRestApi restApi;

        public CloudPlaylistMediaEndpointFactory(CloudPlaylistAccessToken accessToken, ITagManager tagManager, IWatchableThread watchableThread,
            Func<string[], ILocalisation> localisation, ILog log, IRestApi restApi, CloudPlaylistSessionOptions options)
        {
            this.accessToken = accessToken;
            this.tagManager = tagManager;
            this.watchableThread = watchableThread;
            this.localisation = localisation;
            this.log = log;
            this.restApi = restApi;
        }

        // No sign-in is needed (the token is given): the endpoint is built on the watchable thread unless cancelled first.
        public void Create(CancellationToken aCancellationToken, Action<ICloudPlaylistMediaEndpoint> aCallback, Action<Exception> aError)
        {
            watchableThread.Schedule(() =>
            {
                if (!aCancellationToken.IsCancellationRequested)
                {
                    var client = new CloudPlaylistClient(new CloudPlaylistSession(restApi, accessToken), log);
                    aCallback(new CloudPlaylistMediaEndpoint(tagManager, watchableThread, client, localisation, log));
                }
            });
        }
    }
}
