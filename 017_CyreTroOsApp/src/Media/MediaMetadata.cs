using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>Ordered tag values. Adding to a tag already present appends the new strings to its value, so each tag appears once.</summary>
    public class MediaMetadata : IMediaMetadata
    {
        private readonly List<KeyValuePair<ITag, IMediaValue>> iEntries = new List<KeyValuePair<ITag, IMediaValue>>();

        public MediaMetadata()
        {
        }

        public MediaMetadata(IEnumerable<KeyValuePair<ITag, IMediaValue>> aMetadata)
        {
            foreach (KeyValuePair<ITag, IMediaValue> pair in aMetadata)
                Add(pair.Key, pair.Value);
        }

        public void Add(ITag aTag, IMediaValue aValue)
        {
            int index = iEntries.FindIndex(e => e.Key == aTag);
            if (index < 0)
                iEntries.Add(new KeyValuePair<ITag, IMediaValue>(aTag, aValue));
            else
                iEntries[index] = new KeyValuePair<ITag, IMediaValue>(aTag, new MediaValue(iEntries[index].Value.Values.Concat(aValue.Values)));
        }

        public void Add(ITag tag, string value, bool split = false)
        {
            Add(tag, new MediaValue(value, split));
        }

        public void Replace(ITag aTag, string aValue)
        {
            iEntries.RemoveAll(e => e.Key == aTag);
            Add(aTag, aValue);
        }

        public IMediaValue this[ITag aTag]
        {
            get
            {
                foreach (KeyValuePair<ITag, IMediaValue> pair in iEntries)
                {
                    if (pair.Key == aTag)
                        return pair.Value;
                }
                return null;
            }
        }

        public IEnumerator<KeyValuePair<ITag, IMediaValue>> GetEnumerator()
        {
            return iEntries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Base of datums and presets: holds its own copy of the metadata it is given and adds to it.</summary>
    public abstract class MediaDictionary
    {
        protected readonly MediaMetadata metadata;

        protected MediaDictionary()
        {
            metadata = new MediaMetadata();
        }

        protected MediaDictionary(IMediaMetadata aMetadata)
        {
            metadata = new MediaMetadata(aMetadata);
        }

        public IMediaValue this[ITag aTag] { get { return metadata[aTag]; } }

        public void Add(ITag aTag, IMediaValue aValue)
        {
            metadata.Add(aTag, aValue);
        }

        public void Add(ITag aTag, string aValue)
        {
            metadata.Add(aTag, aValue);
        }

        public void Add(ITag aTag, string aValue, bool aSplit)
        {
            metadata.Add(aTag, aValue, aSplit);
        }

        /// <summary>The tag's values given up for the one value: a state that has changed, where adding keeps the old.</summary>
        public void Replace(ITag aTag, string aValue)
        {
            metadata.Replace(aTag, aValue);
        }
    }

    /// <summary>A datum: an id, its type tags (kept as given, null included) and its metadata.</summary>
    public class MediaDatum : MediaDictionary, IMediaDatum
    {
        public MediaDatum(string aId, params ITag[] aType)
        {
            Id = aId;
            Type = aType;
        }

        public MediaDatum(IMediaMetadata aMetadata, string aId, params ITag[] aType)
            : base(aMetadata)
        {
            Id = aId;
            Type = aType;
        }

        public string Id { get; }

        public IEnumerable<ITag> Type { get; }

        public IEnumerator<KeyValuePair<ITag, IMediaValue>> GetEnumerator()
        {
            return metadata.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
