/*
 * Decides which playlist operations the cloud playlist service allows for a media item. Data items
 * are classified by a browse-tree helper built from the service id and tag manager. Adding checks
 * type tags and ids for data, and the URI tag for presets. Removal is limited to supported tracks,
 * deletion to supported playlists, and detail edits are always allowed.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using System.Linq;

namespace CyreTro.CloudPlaylist.MediaEndpoint
{
    public class CloudPlaylistPlaylistChecker : IMediaEndpointPlaylistsChecker
    {
        private const string kServiceId = CloudPlaylistMediaEndpoint.kId;

        private readonly ITagManager tagManager;
        private readonly IBrowseTreeSupport browseTreeSupport;

        public CloudPlaylistPlaylistChecker(ITagManager tagManager)
        {
            this.tagManager = tagManager;

            // The helper uses this checker's own service id, so removal and deletion checks
            // classify data under the same service.
            this.browseTreeSupport = new BrowseTreeSupport(kServiceId, tagManager);
        }

        public string ServiceId
        {
            get { return kServiceId; }
        }

        public bool CanAddToPlaylist(IMediaMetadata metadata)
        {
            if (metadata is IMediaDatum datum)
            {
                var types = datum.Type;
                // Stations are never addable. Mixes are refused only when their id contains
                // deezer.com, so a mix with another id passes.
                return !types.Contains(tagManager.Radio.Station)
                    && (!types.Contains(tagManager.Audio.Mix) || !datum.Id.Contains("deezer.com"));
            }

            if (metadata is IMediaPreset preset)
            {
                // A preset with no URI tag yields null here and is refused.
                var url = ((IMediaMetadata)preset)[tagManager.Audio.Uri]?.Value;
                var hasUrl = url != null;

                var isBlacklisted = hasUrl && url.Contains("spotify://connect");

                return hasUrl && !isBlacklisted;
            }

            // Metadata that is neither a datum nor a preset cannot be added.
            return false;
        }

        public bool CanItemBeRemovedFromPlaylist(IMediaMetadata item)
        {
            if (item == null)
                return false;

            if (item is IMediaDatum datum)
            {
                // Unsupported data is refused before GetDatumType classifies it.
                if (!browseTreeSupport.Supports(datum))
                    return false;

                var datumType = browseTreeSupport.GetDatumType(datum);
                return datumType == EDatumType.Track;
            }

            return false;
        }

        public bool CanModifyPlaylistDetails(IMediaMetadata item)
        {
            return true;
        }

        public bool IsPlaylistThatCanBeDeleted(IMediaMetadata metadata)
        {
            if (metadata is IMediaDatum datum)
            {
                if (!browseTreeSupport.Supports(datum))
                    return false;

                var datumType = browseTreeSupport.GetDatumType(datum);
                return datumType == EDatumType.Playlist;
            }

            return false;
        }
    }
}
