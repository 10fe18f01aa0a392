using bravarex.Core.Support.Extensions;
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.ContentSorting
{
    /// <summary>
    /// Builds the key under which a container's sort preference is stored.
    /// </summary>
    internal static class ContentSortingEndpointKeyFactory
    {
        public const string kQobuzArtistSectionPrefix = "QobuzArtistSection:";
        public const string kTidalArtistSectionPrefix = "TIDALArtistSection:";

        /// <summary>
        /// Endpoint keys act as differentiating IDs for containers. They will bear certain information we need to check.
        /// </summary>
        public static string GetEndpointKeyFor(IMediaDatum datum)
        {
            var endpointKey = string.Empty;

            // Artist sections use a service prefix plus artist id, so sections of different
            // services do not share a preference; sections from other sources return an empty key.
            if (datum.IsArtistSection(out var artistId))
            {
                // do not forget to keep these intact when updating QobuzMediaEndpoints or TidalMediaEndpoints!
                if (datum.IsFromQobuz())
                {
                    endpointKey = kQobuzArtistSectionPrefix + artistId;
                }
                else if (datum.IsFromTidal())
                {
                    endpointKey = kTidalArtistSectionPrefix + artistId;
                }
            }
            else
            {
                // Every other container is keyed by its own id.
                endpointKey = datum.Id;
            }

            return endpointKey;
        }
    }
}
