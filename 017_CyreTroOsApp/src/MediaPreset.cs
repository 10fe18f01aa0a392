/*
 * Base for media presets: a metadata dictionary that also carries Index, Selected, Buffering and
 * Playing, which only subclasses can set. Subclasses also supply Play and CreateIdentifier. Both
 * enumerators return the enumerator of the inherited metadata.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    public abstract class MediaPreset : MediaDictionary, IMediaPreset
    {
        protected MediaPreset() : base() { }

        protected MediaPreset(IMediaMetadata metadata) : base(metadata) { }

        public abstract Task Play();

        public abstract IMediaPresetIdentifier CreateIdentifier();

        public uint Index { get; protected set; }

        public bool Selected { get; protected set; }

        public bool Buffering { get; protected set; }

        public bool Playing { get; protected set; }

        public IEnumerator<KeyValuePair<ITag, IMediaValue>> GetEnumerator()
        {
            return metadata.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return metadata.GetEnumerator();
        }
    }

    /// <summary>
    /// Presents plain metadata as a preset. Nothing sets its state, so Index stays 0 and the three
    /// flags stay false, and Play and CreateIdentifier throw InvalidOperationException.
    /// </summary>
    public class MetadataPresetWrapper : MediaPreset
    {
        public MetadataPresetWrapper(IMediaMetadata metadata) : base(metadata) { }

        public override Task Play()
        {
            throw new System.InvalidOperationException("'Play' should NEVER be called on this wrapper.");
        }

        public override IMediaPresetIdentifier CreateIdentifier()
        {
            throw new System.InvalidOperationException("'CreateIdentifier' should NEVER be called on this wrapper.");
        }
    }
}
