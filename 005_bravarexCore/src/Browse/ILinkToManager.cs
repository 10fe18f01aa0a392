/*
 * Resolves linked album, artist or item ids from media metadata and navigates to linked items.
 */
using CyreTro.Os.App;
using System.Threading.Tasks;

namespace bravarex.Core.Browse
{
    public interface ILinkToManager
    {
        string GetLinkedAlbumId(IMediaMetadata item);

        string GetLinkedArtistId(IMediaMetadata item);

        /// <summary>
        /// Fetches by endpoint, fetch type and item id, all passed together.
        /// </summary>
        Task<IMediaDatum> GetLinkedItem(string endpointId, EFetchByIdType type, string itemId);

        /// <summary>
        /// The bool result reports the navigation outcome. The flag marks calls that come from the
        /// queue or now-playing context.
        /// </summary>
        Task<bool> DoNavigateToLinkedItem(string sourceHandler, string endpointId, EFetchByIdType type, string itemId, bool isQueueOrNowPlaying);
    }
}
