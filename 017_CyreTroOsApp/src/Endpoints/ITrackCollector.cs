using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>Called after each item a collection visits, with the items still pending and the tracks collected so far.</summary>
    public delegate void TrackCollectionProgressCallback(int pendingCount, int collectedCount);

    /// <summary>What a collection expands, what it keeps, and how many tracks it keeps at most.</summary>
    public interface ITrackCollectorPolicy
    {
        uint MaxTracks { get; }
        bool CanExpand(IMediaDatum datum);
        bool CanPlay(IMediaDatum datum);
    }

    public interface ITrackCollector
    {
        Task<IEnumerable<IMediaDatum>> Collect(IProxyMediaEndpoint mediaEndpoint, IMediaDatum datum, CancellationToken token, string[] locale);
        Task<IEnumerable<IMediaDatum>> Collect(IProxyMediaEndpoint mediaEndpoint, IMediaDatum datum, CancellationToken token, string[] locale, TrackCollectionProgressCallback progressCallback);
        Task<IEnumerable<IMediaDatum>> Collect(IProxyMediaEndpoint mediaEndpoint, IEnumerable<IMediaDatum> datums, CancellationToken token, string[] locale);
        Task<IEnumerable<IMediaDatum>> Collect(IProxyMediaEndpoint mediaEndpoint, IEnumerable<IMediaDatum> datums, CancellationToken token, string[] locale, TrackCollectionProgressCallback progressCallback);
    }

    public interface IDatumShuffler
    {
        IEnumerable<IMediaDatum> ShuffleDatums(IEnumerable<IMediaDatum> datumsToShuffle);
    }

    /// <summary>Single-track playlist edits; each insert answers the identifier of the new entry.</summary>
    public interface IPlaylistWriter
    {
        uint TracksMax { get; }
        Task<IMediaPresetIdentifier> Insert(IMediaPresetIdentifier aAfterId, string aUri, IMediaMetadata aMetadata, bool aPlay);
        Task<IMediaPresetIdentifier> InsertNext(string aUri, IMediaMetadata aMetadata, bool aPlay);
        Task<IMediaPresetIdentifier> InsertEnd(string aUri, IMediaMetadata aMetadata, bool aPlay);
        Task Delete(IMediaPresetIdentifier aId);
        Task DeleteAll();
    }
}
