namespace CyreTro.Os.App
{
    public interface ITransportController
    {
        void Play();
        void Pause();
        void Stop();
        void Previous();
        void Next();
        void Seek(uint aSeconds);
        void SeekRelative(int aSeconds);
        void SetRepeat(bool aValue);
        void SetShuffle(bool aValue);
    }

    /// <summary>
    /// The transport state a transport controller writes for the room controller to publish.
    /// </summary>
    public interface IWatchableTransportState
    {
        Watchable<string> TransportState { get; }
        Watchable<bool> Repeat { get; }
        Watchable<bool> Shuffle { get; }
        Watchable<bool> CanPause { get; }
        Watchable<bool> CanSeek { get; }
        Watchable<bool> CanNext { get; }
        Watchable<bool> CanPrev { get; }
        Watchable<bool> HasPlayMode { get; }
        Watchable<bool> HasTransportControl { get; }
    }

    /// <summary>
    /// The source state a source controller writes: whether it has a preset snapshot and next-track info.
    /// </summary>
    public interface IWatchableSourceState
    {
        Watchable<bool> HasSnapshot { get; }
        Watchable<bool> HasInfoNext { get; }
        Watchable<IInfoMetadata> InfoNext { get; }
    }
}
