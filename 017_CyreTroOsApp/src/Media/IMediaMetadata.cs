using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>One tag's value: one or more strings, Value being the first.</summary>
    public interface IMediaValue
    {
        string Value { get; }
        IEnumerable<string> Values { get; }
    }

    /// <summary>Tagged values, one entry per tag; the indexer gives null for a tag not present.</summary>
    public interface IMediaMetadata : IEnumerable<KeyValuePair<ITag, IMediaValue>>
    {
        IMediaValue this[ITag aTag] { get; }
    }

    /// <summary>A browsable or playable item: its id, its type tags and its metadata.</summary>
    public interface IMediaDatum : IMediaMetadata
    {
        string Id { get; }
        IEnumerable<ITag> Type { get; }
    }

    public interface IMediaPresetIdentifier
    {
        string Id { get; }
    }

    /// <summary>An entry of a playlist, radio list, pin list or source list.</summary>
    public interface IMediaPreset : IMediaMetadata
    {
        uint Index { get; }
        bool Selected { get; }
        bool Buffering { get; }
        bool Playing { get; }
        Task Play();
        IMediaPresetIdentifier CreateIdentifier();
    }
}
