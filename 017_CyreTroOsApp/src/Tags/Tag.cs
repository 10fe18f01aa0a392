/*
 * Defines the realms that tags are grouped by, and an immutable tag whose full name and kind flags
 * are fixed when it is built. The constructor is private, so a tag can only come from the five
 * factories, one for each kind. Each factory passes the id, realm and name through unchanged. Ids
 * are checked for uniqueness only when TagManager registers the tag.
 */
namespace CyreTro.Os.App
{
    /// <summary>The groups a tag belongs to; a tag's full name starts with its realm in lower case.</summary>
    public enum TagRealm
    {
        System,
        Global,
        Audio,
        Video,
        Image,
        Radio,
        Browse,
        Playlist,
        Container,
        Pins
    }

    /// <summary>An immutable tag; the factories set the one flag that names its kind (Text sets none).</summary>
    public class Tag : ITag
    {
        private Tag(uint aId, TagRealm aRealm, string aName, bool aIsKey, bool aIsNumeric, bool aIsSearchable, bool aIsArticled)
        {
            Id = aId;
            Realm = aRealm;
            Name = aName;
            // The enum name is lower-cased and joined with a dot, e.g. TagRealm.Playlist with
            // "title" gives "playlist.title"; ToLowerInvariant makes the result the same under
            // every culture.
            FullName = aRealm.ToString().ToLowerInvariant() + "." + aName;
            IsKey = aIsKey;
            IsNumeric = aIsNumeric;
            IsSearchable = aIsSearchable;
            IsArticled = aIsArticled;
        }

        public static ITag CreateTagText(uint aId, TagRealm aRealm, string aName)
        {
            return new Tag(aId, aRealm, aName, false, false, false, false);
        }

        public static ITag CreateTagKey(uint aId, TagRealm aRealm, string aName)
        {
            return new Tag(aId, aRealm, aName, true, false, false, false);
        }

        public static ITag CreateTagNumeric(uint aId, TagRealm aRealm, string aName)
        {
            return new Tag(aId, aRealm, aName, false, true, false, false);
        }

        public static ITag CreateTagSearchable(uint aId, TagRealm aRealm, string aName)
        {
            return new Tag(aId, aRealm, aName, false, false, true, false);
        }

        public static ITag CreateTagArticled(uint aId, TagRealm aRealm, string aName)
        {
            return new Tag(aId, aRealm, aName, false, false, false, true);
        }

        public uint Id { get; }
        public TagRealm Realm { get; }
        public string Name { get; }
        public string FullName { get; }
        public bool IsKey { get; }
        public bool IsNumeric { get; }
        public bool IsSearchable { get; }
        public bool IsArticled { get; }
        /// <summary>
        /// None of the factories can set this, so no Tag is ever a hyper tag.
        /// </summary>
        public bool IsHyper { get { return false; } }
    }
}
