
namespace CyreTro.Os.App
{
    /// <summary>
    /// The 'TagManager' provides access to all known media tags by unique ids or realm and name fields.
    /// </summary>
    public interface ITagManager
    {
        /// <summary>
        /// Tags are looked up by id, or by realm and then by name through ITagRealm.
        /// </summary>
        uint MaxSystemTagId { get; }
        ITag this[uint aId] { get; }
        ITagRealm this[TagRealm aRealm] { get; }

        ITagRealmSystem System { get; }
        ITagRealmGlobal Global { get; }
        ITagRealmAudio Audio { get; }
        ITagRealmVideo Video { get; }
        ITagRealmImage Image { get; }
        ITagRealmRadio Radio { get; }
        ITagRealmBrowse Browse { get; }
        ITagRealmPlaylist Playlist { get; }
        ITagRealmContainer Container { get; }
        ITagRealmPins Pins { get; }

        /// <summary>
        /// Use this to check that an id is known before indexing by id.
        /// </summary>
        bool HasTagWithId(uint tagId);
    }
}
