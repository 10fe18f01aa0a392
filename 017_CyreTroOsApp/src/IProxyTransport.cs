/*
 * Transport proxy contract that pairs watchable capability flags (skip next and previous, shuffle,
 * repeat, pause, seek) and state values with async commands acting on the same features.
 */
using System;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    public interface IProxyTransport : IProxy, IDisposable
    {
        IWatchable<string> Modes { get; }
        IWatchable<bool> CanSkipNext { get; }
        IWatchable<bool> CanSkipPrevious { get; }
        IWatchable<bool> CanShuffle { get; }
        IWatchable<bool> Shuffle { get; }
        IWatchable<bool> CanRepeat { get; }
        IWatchable<bool> Repeat { get; }
        IWatchable<bool> CanPause { get; }
        IWatchable<bool> CanSeek { get; }
        /// <summary>
        /// StreamId is watched here and is the value that both seek calls take as their first
        /// argument.
        /// </summary>
        IWatchable<uint> StreamId { get; }
        IWatchable<string> TransportState { get; }

        Task Play();
        Task Pause();
        Task Stop();
        Task SkipPrevious();
        Task SkipNext();
        /// <summary>
        /// Absolute seek takes an unsigned position, while relative seek takes a signed int offset,
        /// so it accepts negative values.
        /// </summary>
        Task SeekSecondAbsolute(uint aStreamId, uint aValue);
        Task SeekSecondRelative(uint aStreamId, int aValue);
        Task SetRepeat(bool aValue);
        Task SetShuffle(bool aValue);
        Task PlayAs(string aMode, string aCommand);
    }
}
