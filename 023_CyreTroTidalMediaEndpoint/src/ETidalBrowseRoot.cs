/*
 * Names the root browse nodes as plain enum values; none is given a value, so each takes its
 * declaration position, and reordering or inserting members changes any stored or compared
 * integer.
 */
namespace CyreTro.Tidal.MediaEndpoint
{
    public enum ETidalBrowseRoot
    {
        genres,
        moods,
        featured,
        rising,
        mixes,
        favourites,
        newAlbums,
        newPlaylists,
        newTracks,
        recommendedAlbums,
        recommendedPlaylists,
        recommendedTracks,
        topAlbums,
        topTracks,
        localAlbums,
        localPlaylists,
        localTracks,
        exclusivePlaylists,
        risingAlbums,
        risingPlaylists,
        risingTracks
    }
}
