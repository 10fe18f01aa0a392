/*
 * Wraps a proxy media endpoint, copying its id, name and artwork once at construction and
 * classifying it by type and subtype. Classification checks a fixed list of service ids first,
 * then whether the proxy reports itself as a device, then its model name. Of all these cases, only
 * the Spotify Connect id yields the Unknown subtype, so only those endpoints write the log line.
 * The properties never change after construction.
 */
using System;
using CyreTro.Os.App;
using meldaTo;

namespace bravarex.Core.Browse
{
    /// <summary>
    /// The app's view of a proxy endpoint: its id, name and artwork, and its kind worked out from
    /// its id, attributes and model name.
    /// </summary>
    public class MediaEndpoint : IMediaEndpoint
    {
        public MediaEndpoint(IProxyMediaEndpoint proxy, ILog log)
        {
            Id = proxy.Id;
            Name = proxy.Name;
            Artwork = proxy.Artwork;
            (Type, SubType) = Classify(proxy);

            if (SubType == EMediaEndpointSubType.Unknown)
            {
                log.With(nameof(MediaEndpoint), "ctr").Write("No subtype known for endpoint {0} ({1})", Id, proxy.ModelName);
            }
        }

        public string Id { get; }
        public string Name { get; }
        public string Artwork { get; }
        public EMediaEndpointType Type { get; }
        public EMediaEndpointSubType SubType { get; }

        private static (EMediaEndpointType, EMediaEndpointSubType) Classify(IProxyMediaEndpoint proxy)
        {
            // The id is matched exactly and case-sensitively, so a differently cased id falls
            // through to the media server checks below.
            switch (proxy.Id)
            {
                case "tidalhifi.com": return (EMediaEndpointType.StreamingService, EMediaEndpointSubType.Tidal);
                case "qobuz.com": return (EMediaEndpointType.StreamingService, EMediaEndpointSubType.Qobuz);
                case "calmradio.com": return (EMediaEndpointType.StreamingService, EMediaEndpointSubType.CalmRadio);
                case "tunein.com": return (EMediaEndpointType.StreamingService, EMediaEndpointSubType.TuneIn);
                case "deezer.com": return (EMediaEndpointType.StreamingService, EMediaEndpointSubType.Deezer);
                case "airable.radio": return (EMediaEndpointType.StreamingService, EMediaEndpointSubType.AirableRadio);
                // Spotify Connect is a streaming service with no subtype of its own.
                case Constants.kSpotifyConnectId: return (EMediaEndpointType.StreamingService, EMediaEndpointSubType.Unknown);
                case CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId: return (EMediaEndpointType.CloudPlaylist, EMediaEndpointSubType.CloudPlaylists);
            }

            // Everything else is a media server: one reported as a device, a home media server's
            // library or iTunes share, or a plain UPnP server.
            if (proxy.IsDevice())
            {
                return (EMediaEndpointType.Music, EMediaEndpointSubType.Device);
            }

            // A null model name is treated as empty and so ends up as UPnP.
            var model = proxy.ModelName ?? string.Empty;
            // iTunes is checked before library, so a model name containing both words, such as
            // "iTunes Library", is classed as Itunes.
            if (model.Contains("itunes", StringComparison.OrdinalIgnoreCase))
            {
                return (EMediaEndpointType.Music, EMediaEndpointSubType.Itunes);
            }
            if (model.Contains("library", StringComparison.OrdinalIgnoreCase))
            {
                return (EMediaEndpointType.Music, EMediaEndpointSubType.Library);
            }
            // A model name containing neither word, including an empty one, is taken to be a plain
            // UPnP server.
            return (EMediaEndpointType.Music, EMediaEndpointSubType.UPnP);
        }
    }
}
