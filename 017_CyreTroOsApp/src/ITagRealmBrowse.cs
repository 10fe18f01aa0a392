/*
 * Browse category and browse field tags, reachable as named properties alongside the name indexer
 * inherited from ITagRealm.
 */
namespace CyreTro.Os.App
{
    /// <summary>
    /// Provides access to all browse realm tags.
    /// </summary>
    public interface ITagRealmBrowse : ITagRealm
    {
        ITag New { get; }
        ITag More { get; }
        ITag Rising { get; }
        ITag Featured { get; }
        ITag Purchased { get; }
        ITag Favourites { get; }
        ITag Genres { get; }
        ITag Mixes { get; }
        ITag UserContent { get; }
        ITag Playlists { get; }
        ITag Popular { get; }
        ITag Press { get; }
        ITag BestSellers { get; }
        ITag Artists { get; }
        ITag TopAlbums { get; }
        ITag Trending { get; }
        ITag EditorPicks { get; }
        ITag Id { get; }
        ITag Key { get; }
        ITag Link { get; }
        ITag Hint { get; }
        /// <summary>
        /// New, Recommended, Local and Rising each have album, playlist and track variants, while
        /// Top has albums and tracks only, and New and Rising also exist as plain tags.
        /// </summary>
        ITag NewAlbums { get; }
        ITag NewPlaylists { get; }
        ITag NewTracks { get; }
        ITag RecommendedAlbums { get; }
        ITag RecommendedPlaylists { get; }
        ITag RecommendedTracks { get; }
        ITag TopTracks { get; }
        ITag LocalAlbums { get; }
        ITag LocalPlaylists { get; }
        ITag LocalTracks { get; }
        ITag ExclusivePlaylists { get; }
        ITag Sortable { get; }
        ITag RisingAlbums { get; }
        ITag RisingTracks { get; }
        ITag RisingPlaylists { get; }
    }
}
