/*
 * Builds the tag registry. TagManager creates each realm in turn, and each realm's constructor
 * calls back into the manager through ITagManagerInitialiser.Add to register its static tags by
 * id, while also keeping them by name for its own indexer. A realm built with the global realm
 * falls back to it for names it lacks. Every dictionary here is filled with Add, so a repeated id,
 * name or realm throws during construction; tag ids must therefore be unique across all realms.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>Base of the realms: keeps the realm's tags by name and registers each with the manager.</summary>
    internal abstract class TagRealmBase : ITagRealm
    {
        private readonly ITagRealmGlobal iGlobal;
        private readonly Dictionary<string, ITag> iTags = new Dictionary<string, ITag>();

        protected TagRealmBase()
        {
        }

        protected TagRealmBase(ITagRealmGlobal aGlobal)
        {
            iGlobal = aGlobal;
        }

        protected void Add(ITag aTag, ITagManagerInitialiser aInitialiser)
        {
            // A name repeated within the realm throws here, before the manager is told about the
            // tag.
            iTags.Add(aTag.Name, aTag);
            aInitialiser.Add(aTag);
        }

        // A name not in this realm is looked up in the global realm, when the realm was given it.
        public ITag this[string aName]
        {
            get
            {
                ITag tag;
                if (iTags.TryGetValue(aName, out tag))
                    return tag;
                // A realm built with the parameterless constructor returns null for an unknown
                // name instead of throwing.
                return (iGlobal == null) ? null : iGlobal[aName];
            }
        }
    }

    internal class TagRealmSystem : TagRealmBase, ITagRealmSystem
    {
        public TagRealmSystem(ITagManagerInitialiser aInitialiser)
        {
            Add(folder, aInitialiser);
            Add(realm, aInitialiser);
        }

        public ITag Folder { get { return folder; } }
        public ITag Realm { get { return realm; } }

        /// <summary>
        /// These fields are static, so every TagRealmSystem, and so every TagManager, shares the
        /// same two tag instances.
        /// </summary>
        private static readonly ITag folder = Tag.CreateTagText(1, TagRealm.System, "folder");
        private static readonly ITag realm = Tag.CreateTagText(2, TagRealm.System, "realm");
    }

    internal class TagRealmGlobal : TagRealmBase, ITagRealmGlobal
    {
        public TagRealmGlobal(ITagManagerInitialiser aInitialiser)
        {
            Add(hash, aInitialiser);
        }

        public ITag Hash { get { return hash; } }

        private static readonly ITag hash = Tag.CreateTagText(50, TagRealm.Global, "hash");
    }

    internal class TagRealmPins : TagRealmBase, ITagRealmPins
    {
        public TagRealmPins(ITagManagerInitialiser aInitialiser)
        {
            Add(uri, aInitialiser);
            Add(type, aInitialiser);
            Add(mode, aInitialiser);
            Add(title, aInitialiser);
            Add(shuffle, aInitialiser);
        }

        public ITag Uri { get { return uri; } }
        public ITag Type { get { return type; } }
        public ITag Mode { get { return mode; } }
        public ITag Title { get { return title; } }
        public ITag Shuffle { get { return shuffle; } }

        /// <summary>
        /// The pins realm uses ids 500 to 504, apart from the system ids 1 and 2 and the global id
        /// 50.
        /// </summary>
        private static readonly ITag uri = Tag.CreateTagText(500, TagRealm.Pins, "uri");
        private static readonly ITag type = Tag.CreateTagText(501, TagRealm.Pins, "type");
        private static readonly ITag mode = Tag.CreateTagText(502, TagRealm.Pins, "mode");
        private static readonly ITag title = Tag.CreateTagText(503, TagRealm.Pins, "title");
        private static readonly ITag shuffle = Tag.CreateTagText(504, TagRealm.Pins, "shuffle");
    }

    /// <summary>All known tags by id and by realm; the tags are static, so every manager hands out the same instances.</summary>
    public class TagManager : ITagManager, ITagManagerInitialiser
    {
        private readonly Dictionary<uint, ITag> iTags = new Dictionary<uint, ITag>();
        private readonly Dictionary<TagRealm, ITagRealm> iRealms = new Dictionary<TagRealm, ITagRealm>();

        public TagManager()
        {
            System = Register(TagRealm.System, new TagRealmSystem(this));
            // This is read before any other realm registers, so it is the largest system id: with
            // folder (1) and realm (2) it is 2. Max throws on an empty sequence, so the system
            // realm must register at least one tag.
            MaxSystemTagId = iTags.Keys.Max();
            // Global must be built before the realms that take it as a fallback; if it came after
            // them, they would be passed null.
            Global = Register(TagRealm.Global, new TagRealmGlobal(this));
            Audio = Register(TagRealm.Audio, new TagRealmAudio(this, Global));
            Video = Register(TagRealm.Video, new TagRealmVideo(this, Global));
            Image = Register(TagRealm.Image, new TagRealmImage(this, Global));
            Radio = Register(TagRealm.Radio, new TagRealmRadio(this));
            Browse = Register(TagRealm.Browse, new TagRealmBrowse(this));
            Playlist = Register(TagRealm.Playlist, new TagRealmPlaylist(this, Global));
            Container = Register(TagRealm.Container, new TagRealmContainer(this));
            Pins = Register(TagRealm.Pins, new TagRealmPins(this));
        }

        private T Register<T>(TagRealm aRealm, T aTagRealm) where T : ITagRealm
        {
            iRealms.Add(aRealm, aTagRealm);
            return aTagRealm;
        }

        /// <summary>
        /// The explicit implementation keeps registration off the public surface; it can only be
        /// called through a reference typed as the initialiser, which is how the realms receive it.
        /// </summary>
        void ITagManagerInitialiser.Add(ITag aTag)
        {
            iTags.Add(aTag.Id, aTag);
        }

        public uint MaxSystemTagId { get; }
        /// <summary>
        /// An unknown id throws KeyNotFoundException; call HasTagWithId first when the id may be
        /// unregistered.
        /// </summary>
        public ITag this[uint aId] { get { return iTags[aId]; } }
        public ITagRealm this[TagRealm aRealm] { get { return iRealms[aRealm]; } }

        public ITagRealmSystem System { get; }
        public ITagRealmGlobal Global { get; }
        public ITagRealmAudio Audio { get; }
        public ITagRealmVideo Video { get; }
        public ITagRealmImage Image { get; }
        public ITagRealmRadio Radio { get; }
        public ITagRealmBrowse Browse { get; }
        public ITagRealmPlaylist Playlist { get; }
        public ITagRealmContainer Container { get; }
        public ITagRealmPins Pins { get; }

        public bool HasTagWithId(uint tagId)
        {
            return iTags.ContainsKey(tagId);
        }
    }
}
