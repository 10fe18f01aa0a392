/*
 * Keeps a grouped view of the current room's play queue and passes queue edits to that room's
 * playlist writer. Room add and remove events from the room cache rebuild the room's music watcher
 * through the factory. The QueueWatcher then reports each new raw queue snapshot to
 * OnQueueSnapshotChanged, which reads every item and publishes a GroupedQueue, an error snapshot
 * or an empty snapshot through Snapshot. Deleting or moving a header first reads forward from the
 * header's index in growing chunks until its album group ends. It then applies the edit to the
 * whole group on the default task scheduler.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Threading.Tasks;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using bravarex.Core.Common.Snapshots;
using bravarex.Core.Common;
using Microsoft.Maui.Storage;
using MvvmCross;
using CyreTro.Os.App;
using Redux;
using meldaTo;
using Core.Common.Notifications;

namespace bravarex.Core.Queue
{
    using IQueueSnapshot = IWatchableSnapshot<IMediaPreset>;

    public class QueueManager : IQueueManager
    {
        /// <summary>
        /// Step size for group-track reads: each retry reads this many more items, clamped so a
        /// read never passes the snapshot total.
        /// </summary>
        private const uint kReadChunk = 20;
        private readonly IDisposable roomCacheSubscription;
        private readonly IStandardRoomCache standardRoomCache;
        private readonly ITagManager tagManager;
        private readonly ILocalisedTextProvider textProvider;
        private readonly INotificationManager notificationManager;
        private readonly Watchable<IWatchableSnapshot<IQueueItem>> snapshot;
        private readonly Func<IStandardRoom, IDisposableStandardRoomWatcherMusic> factory;
        private readonly IWatchableThread thread;
        private readonly ILog log;
        private readonly QueueWatcher queueWatcher;
        private readonly DisposeHandler disposeHandler;
        private readonly CancellationTokenSource managerTokenSource;
        /// <summary>
        /// Shared by the full-queue read and by group-track reads; OnQueueSnapshotChanged resets it
        /// on every incoming snapshot.
        /// </summary>
        private readonly ResetableCancellationTokenSource readTokenSource;
        private bool disposed;
        private IDisposableStandardRoomWatcherMusic stdRoomWatcherMusic;
        /// <summary>
        /// Latest raw queue snapshot from QueueWatcher; GetGroupTracks reads its Total and items,
        /// so header deletes and moves depend on a snapshot having arrived.
        /// </summary>
        private IQueueSnapshot musicSnapshot;
        private IStore<AppState> store;

        /// <summary>
        /// The room-change subscription is made last, after every field its handler uses is
        /// assigned; the IoC container must already hold the resolved services.
        /// </summary>
        public QueueManager(Func<IStandardRoom, IDisposableStandardRoomWatcherMusic> factory, IWatchableThread thread, ILog log)
        {
            tagManager = new TagManager();
            this.factory = factory;
            this.thread = thread;
            this.log = log.With("bravarex.core", nameof(QueueManager));
            disposeHandler = new DisposeHandler();
            managerTokenSource = new CancellationTokenSource();
            readTokenSource = new ResetableCancellationTokenSource();
            snapshot = new Watchable<IWatchableSnapshot<IQueueItem>>(thread, nameof(snapshot), new NullSnapshot<IQueueItem>());
            queueWatcher = new QueueWatcher(thread, OnQueueSnapshotChanged);
            textProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
            standardRoomCache = Mvx.IoCProvider.Resolve<IStandardRoomCache>();
            notificationManager = Mvx.IoCProvider.Resolve<INotificationManager>();
            roomCacheSubscription = standardRoomCache.WhenCurrentRoomChangeOccurs.Subscribe(WhenCurrentRoomChanges);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The room-change subscription is dropped before the watchers are disposed, and the
        /// disposed flag stops CreateMusicWatcher from building a new watcher afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposeHandler.Dispose();
                roomCacheSubscription.Dispose();

                readTokenSource.Dispose();
                managerTokenSource.Dispose();

                queueWatcher.Dispose();
                stdRoomWatcherMusic?.Dispose();
                snapshot.Dispose();
                disposed = true;
            }
        }

        /// <summary>
        /// A null argument falls back to the store from the IoC container; the failure notification
        /// in Play reads this field through a lambda.
        /// </summary>
        public void Subscribe(IStore<AppState> constructedStore = null)
        {
            store = constructedStore ?? Mvx.IoCProvider.Resolve<IStore<AppState>>();
            queueWatcher.SetStore(store);
        }

        /// <summary>
        /// Only Add and Remove change the watcher; other change types are ignored, and exceptions
        /// are logged rather than raised back into the room-change stream.
        /// </summary>
        private void WhenCurrentRoomChanges(RoomChange change)
        {
            try
            {
                switch (change.ChangeType)
                {
                    case ERoomChangeType.Add:
                        CreateMusicWatcher(change.Room);
                        break;
                    case ERoomChangeType.Remove:
                        CreateMusicWatcher(null);
                        break;
                }
            }
            catch (Exception e)
            {
                log.With(nameof(QueueManager), nameof(WhenCurrentRoomChanges)).Write("Failed to handle room change", e);
            }
        }

        public IWatchable<IWatchableSnapshot<IQueueItem>> Snapshot => snapshot;

        public void SetRepeat(bool repeat)
        {
            stdRoomWatcherMusic?.SetRepeat(repeat);
        }

        public void SetShuffle(bool shuffle)
        {
            stdRoomWatcherMusic?.SetShuffle(shuffle);
        }

        /// <summary>
        /// Because this is async void, a failure is caught here, logged and shown to the user as an
        /// error notification.
        /// </summary>
        public async void Play(IMediaPreset item)
        {
            try
            {
                await item.Play();
            }
            catch (Exception e)
            {
                log.With(nameof(QueueManager), nameof(Play)).Write("Failed to play queue item.", e);
                NotificationBuilder notificationBuilder = new NotificationBuilder(this, textProvider.Text("Queue.Notification.ItemFailedToPlay", "Failed to play item."), () => store, ENotificationPriority.Error, ENotificationOptions.None);
                notificationManager.ShowNotification(notificationBuilder.Build());
            }
        }

        /// <summary>
        /// For a header, the group's tracks are fetched asynchronously and then each is deleted;
        /// the continuation runs only if the fetch completed and the manager token was not
        /// cancelled. Other items are deleted at once. With no current watcher, nothing is deleted.
        /// </summary>
        public void Delete(IMediaPreset item)
        {
            if (item is IQueueItemHeader)
            {
                GetGroupTracks(item).ContinueWith(t =>
                {
                    foreach (IMediaPreset i in t.Result)
                    {
                        stdRoomWatcherMusic?.PlaylistWriter.Delete(i);
                    }
                }, managerTokenSource.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
            }
            else
            {
                stdRoomWatcherMusic?.PlaylistWriter.Delete(item);
            }
        }

        public void Delete(IEnumerable<IMediaPreset> items)
        {
            foreach (IMediaPreset item in items)
            {
                Delete(item);
            }
        }

        public void DeleteAll()
        {
            stdRoomWatcherMusic?.PlaylistWriter?.DeleteAll();
        }

        /// <summary>
        /// Moving a header moves its whole group. If afterItem is one of the group's own tracks,
        /// the group is left in place.
        /// </summary>
        public void Move(IMediaPreset afterItem, IMediaPreset item)
        {
            if (item is IQueueItemHeader)
            {
                GetGroupTracks(item).ContinueWith(t =>
                {
                    // Move the group if it doesn't start at the same position as where it is going
                    if (!t.Result.Contains(afterItem))
                        stdRoomWatcherMusic?.PlaylistWriter.Reorder(afterItem, t.Result);
                }, managerTokenSource.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
            }
            else
            {
                stdRoomWatcherMusic?.PlaylistWriter.Reorder(afterItem, item);
            }
        }

        public void Move(IMediaPreset afterItem, IEnumerable<IMediaPreset> items)
        {
            stdRoomWatcherMusic?.PlaylistWriter.Reorder(afterItem, items);
        }

        /// <summary>
        /// Must run on the watchable thread. The old watcher is detached from QueueWatcher before
        /// it is disposed, so no snapshot is read from a disposed watcher; a null room leaves no
        /// watcher.
        /// </summary>
        private void CreateMusicWatcher(IStandardRoom room)
        {
            thread.Assert();

            queueWatcher.SetMusic(null);
            stdRoomWatcherMusic?.Dispose();
            stdRoomWatcherMusic = null;

            // Checked after teardown so a room change arriving after Dispose still frees the old
            // watcher but creates no new one.
            if (disposed)
                return;

            if (room != null)
            {
                stdRoomWatcherMusic = factory(room);
                queueWatcher.SetMusic(stdRoomWatcherMusic);
            }
        }

        /// <summary>
        /// Callback for when the room watcher's snapshot changes.
        /// </summary>
        /// <param name="incomingSnapshot"></param>
        private void OnQueueSnapshotChanged(IQueueSnapshot incomingSnapshot)
        {
            thread.Assert();
            // Ensure any queued reads are cancelled
            readTokenSource.Reset();
            var token = readTokenSource.Token;
            musicSnapshot = incomingSnapshot;
            // A null or empty queue publishes an empty snapshot instead of reading.
            if (incomingSnapshot != null && incomingSnapshot.Total != 0)
            {
                var expectedTotal = incomingSnapshot.Total;
                incomingSnapshot.Read(0, incomingSnapshot.Total, token, fragment =>
                {
                    // The total is captured when the read starts. If the fragment holds a
                    // different count, an error snapshot is published instead of a partial queue;
                    // for example, 10 items returned for an expected 12.
                    if (fragment.Data.Count() != expectedTotal)
                    {
                        snapshot.Update(new QueueErrorSnapshot());
                        return;
                    }
                    snapshot.Update(new GroupedQueue(fragment.Data));
                });

            }
            else
            {
                snapshot.Update(new NullSnapshot<IQueueItem>());
            }
        }

        /// <summary>
        /// The first read covers kReadChunk items from the header, clamped to the end of the queue:
        /// index 95 with Total 100 reads 5 items.
        /// </summary>
        private Task<IEnumerable<IMediaPreset>> GetGroupTracks(IMediaPreset item)
        {
            var tcs = new TaskCompletionSource<IEnumerable<IMediaPreset>>();
            uint chunk = kReadChunk;
            if (item.Index + chunk > musicSnapshot.Total)
                chunk = musicSnapshot.Total - item.Index;

            GetGroupTracks(tcs, musicSnapshot, item, chunk);
            return tcs.Task;
        }

        /// <summary>
        /// Each attempt rereads from item.Index with a larger count until the group's end is seen.
        /// For example, at index 10 with Total 100 and an album at 10–34, reading 20 items gives
        /// one group that has not reached Total. Reading 40 then gives two groups, and the first
        /// one (10–34) is returned.
        /// </summary>
        private void GetGroupTracks(TaskCompletionSource<IEnumerable<IMediaPreset>> tcs, IQueueSnapshot snapshot, IMediaPreset item, uint count)
        {
            snapshot.Read(item.Index, count, readTokenSource.Token, fragment =>
            {
                var grouping = fragment.Data
                    .WithAdjacentGrouping()
                    .GroupBy(i => GroupedQueue.GetUniqueAlbum(i, tagManager));
                // There are multiple group in this chunk, that indicates that the group stop in this chunk, we have found all the group tracks by reading twice.
                // or The count of grouping is 1, this also mean there are two possibilities for found all the group tracks.
                // * 1. a group with multiple items when read has stopped within the album and we have all of the tracks
                // * 2. signle item read that happened to end at the end of the album
                if (grouping.Count() > 1 || (grouping.Count() == 1 && item.Index + count == snapshot.Total))
                {
                    // The first group is the one starting at item.Index, because every read begins
                    // there.
                    tcs.SetResult(grouping.First());
                    return;
                }

                // When this count reaches the end of the queue, the next pass meets the Total
                // condition above, so the recursion ends.
                uint nextCount = count + kReadChunk;
                if (item.Index + nextCount > snapshot.Total)
                    nextCount = snapshot.Total - item.Index;
                GetGroupTracks(tcs, snapshot, item, nextCount);
            });
        }
    }
}
