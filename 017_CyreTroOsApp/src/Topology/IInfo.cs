/*
 * Read-only shapes for what a device reports about playback: a track's URI and metadata, its
 * metatext, stream details and channel name, each with an Enabled flag. IPrivacyPolicyDetails
 * declares no members.
 */
namespace CyreTro.Os.App
{
    public interface IInfoMetadata
    {
        bool Enabled { get; }
        string Uri { get; }
        IMediaMetadata Metadata { get; }
    }

    public interface IInfoMetatext
    {
        bool Enabled { get; }
        IMediaMetadata Metatext { get; }
    }

    public interface IInfoDetails
    {
        bool Enabled { get; }
        uint Duration { get; }
        uint BitRate { get; }
        uint BitDepth { get; }
        uint SampleRate { get; }
        bool Lossless { get; }
        string CodecName { get; }
    }

    public interface IInfoChannel
    {
        bool Enabled { get; }
        string Name { get; }
    }

    public interface IPrivacyPolicyDetails
    {
    }
}
