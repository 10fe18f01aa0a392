/*
 * Typed views of three tag realms, each exposing its tags as properties; TagManager hands out the
 * system, radio and playlist realms through properties of these types.
 */
namespace CyreTro.Os.App
{
    /// <summary>The system realm: tags the framework itself puts on datums.</summary>
    public interface ITagRealmSystem : ITagRealm
    {
        /// <summary>
        /// Backed by a text tag with id 1 and full name "system.folder"; Realm is id 2,
        /// "system.realm".
        /// </summary>
        ITag Folder { get; }
        ITag Realm { get; }
    }

    /// <summary>The video realm; it registers no tags of its own.</summary>
    public interface ITagRealmVideo : ITagRealm
    {
    }

    /// <summary>
    /// TagManager builds this realm from the initialiser alone, without passing it the global
    /// realm.
    /// </summary>
    public interface ITagRealmRadio : ITagRealm
    {
        ITag Host { get; }
        ITag Schedule { get; }
        ITag Slogan { get; }
        ITag Network { get; }
        ITag Show { get; }
        ITag Station { get; }
    }

    /// <summary>
    /// Unlike the radio realm, TagManager passes this realm the global realm when building it.
    /// </summary>
    public interface ITagRealmPlaylist : ITagRealm
    {
        ITag Playlist { get; }
        ITag PlaylistType { get; }
        ITag PlaylistTitle { get; }
        ITag Title { get; }
        ITag Duration { get; }
        ITag LastModified { get; }
        ITag Version { get; }
        ITag Created { get; }
        ITag Track { get; }
        ITag Tracks { get; }
        ITag Index { get; }
        ITag PlaylistCategory { get; }
        ITag ArtworkThumbnails { get; }
        ITag AddTo { get; }
        ITag RemoveFrom { get; }
        ITag Delete { get; }
    }
}
