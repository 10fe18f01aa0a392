/*
 * Controls the playback queue: a watchable snapshot of queue items, repeat and shuffle switches,
 * and play, delete and move operations on presets.
 */
using CyreTro.Os.App;
using System.Collections.Generic;

namespace bravarex.Core.Queue
{
    public interface IQueueManager
    {
        IWatchable<IWatchableSnapshot<IQueueItem>> Snapshot { get; }
        
        void SetRepeat(bool repeat);

        void SetShuffle(bool shuffle);

        void Play(IMediaPreset item);

        void Delete(IMediaPreset item);

        void Delete(IEnumerable<IMediaPreset> items);

        void DeleteAll();

        /// <summary>
        /// Moves the item, or the items, to follow afterItem.
        /// </summary>
        void Move(IMediaPreset afterItem, IMediaPreset item);

        void Move(IMediaPreset afterItem, IEnumerable<IMediaPreset> items);
    }
}
