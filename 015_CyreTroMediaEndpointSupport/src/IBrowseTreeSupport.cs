/*
 * Declares the builder and reader of an endpoint's browse-tree identifiers. Each typed Create
 * method makes a MediaDatum under a parent from an id plus optional extra parameters. The
 * container methods build the datum from a path key, a path value and type tags. Supports, Search,
 * GetKeyId, GetDatumType and IdKeyName read identifiers back. CloudPlaylistMediaDatumFactory uses
 * CreateContainer, CreatePlaylist and CreateTrack.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Builds and reads the endpoint:// identifiers of an endpoint's browse tree (see BrowseTreeSupport).
    /// </summary>
    public interface IBrowseTreeSupport
    {
        /// <summary>
        /// additionalParams defaults to null, and only playlists take the sortable flag, which
        /// defaults to false.
        /// </summary>
        MediaDatum CreatePlaylist(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null, bool sortable = false);
        MediaDatum CreateAlbum(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null);
        MediaDatum CreateArtist(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null);
        MediaDatum CreateTrack(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null);
        MediaDatum CreateRadioStation(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null);
        MediaDatum CreateRadioShow(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null);
        MediaDatum CreatePodcast(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null);
        MediaDatum CreateEpisode(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null);
        MediaDatum CreateMix(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null);
        /// <summary>
        /// The trailing tags become the datum's type; for example, the playlist factory passes
        /// Container.Title here.
        /// </summary>
        MediaDatum CreateContainer(IMediaDatum parentContainer, string pathKey, string pathValue, params ITag[] type);
        MediaDatum CreateContainer(IMediaDatum parentContainer, string pathKey, string pathValue, Dictionary<string, string> additionalParams, params ITag[] type);
        /// <summary>
        /// The floating variants take the same arguments as CreateContainer, in the same two forms,
        /// with and without extra parameters.
        /// </summary>
        MediaDatum CreateFloatingContainer(IMediaDatum parentContainer, string pathKey, string pathValue, params ITag[] type);
        MediaDatum CreateFloatingContainer(IMediaDatum parentContainer, string pathKey, string pathValue, Dictionary<string, string> additionalParams, params ITag[] type);
        bool Supports(IMediaDatum mediaDatum);
        /// <summary>
        /// isQueryParam defaults to false when the caller leaves it out.
        /// </summary>
        string Search(IMediaDatum mediaDatum, string pathKey, bool isQueryParam = false);
        string GetKeyId(IMediaDatum datum);
        EDatumType GetDatumType(IMediaDatum datum);
        string IdKeyName(EDatumType datumType);
    }
}
