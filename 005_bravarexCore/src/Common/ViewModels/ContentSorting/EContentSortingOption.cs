/*
 * Sort choices offered to content screens; None is the first member, so it is the enum's default
 * value.
 */
namespace bravarex.Core.Common.ViewModels.ContentSorting
{
    public enum EContentSortingOption
    {
        None,
        Default,
        ByDateAdded,

        // QoBuz
        ByReleaseDate,
        ByPurchaseDate,
        ByLastModified,

        // Spotify & Qobuz
        ByTrack,
        ByAlbum,
        ByArtist,

        // Spotify
        ByPlaylistName,
        ByPlaylistDateCreated,
    }
}
