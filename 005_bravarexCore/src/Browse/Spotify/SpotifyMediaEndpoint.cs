using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.Spotify
{
    /// <summary>
    /// Spotify Connect as a browse entry: it is played from the Spotify app, so it has no device,
    /// no sessions and no tabs.
    /// </summary>
    internal class SpotifyMediaEndpoint : IProxyMediaEndpoint
    {
        public string Id => Constants.kSpotifyConnectId;
        public string Name => "Spotify";
        public string Udn => Constants.kSpotifyConnectId;
        public string Artwork => "res:Service.Spotify.Hint";
        public string ModelName => null;
        public string ModelInfo => null;
        public IEnumerable<string> Attributes => Array.Empty<string>();
        public IDevice Device => null;

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, string[] aLocale)
        {
        }

        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            aCallback(Array.Empty<string>());
        }

        public Task<IMediaMetadata> GetFurtherInfo(IMediaMetadata aMetadata, CancellationToken aCancellationToken)
        {
            return Task.FromResult(aMetadata);
        }

        public void Dispose()
        {
        }
    }
}
