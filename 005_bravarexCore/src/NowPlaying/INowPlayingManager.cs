/*
 * Publishes now-playing metadata as a Reactive subject; the internal updatable variant feeds info
 * metadata in through UpdateMetadata.
 */
using CyreTro.Os.App;
using System.Reactive.Subjects;

namespace bravarex.Core.NowPlaying
{
    public interface INowPlayingManager
    {
        ISubject<IMediaMetadata> WhenCurrentlyPlayingMetadataChanges { get; }
    }

    interface IUpdatableNowPlayingManager : INowPlayingManager
    {
        void UpdateMetadata(IInfoMetadata infoMetadata);
    }
}
