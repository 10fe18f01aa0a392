/*
 * Mirrors a room's music service into the Redux store and forwards its track snapshots to a
 * callback. Subscriptions are nested in three levels. SetMusic subscribes to Active. Active
 * becoming true subscribes to Enabled. Enabled becoming true subscribes to Repeat, Shuffle and
 * Snapshot. Each level disposes the levels below it before subscribing again, so at most one chain
 * is live. When there is no music or it is disabled, availability, edit mode, repeat and shuffle
 * are set to false and the callback gets null. Dispatches are dropped until SetStore supplies a
 * store.
 */
using System;
using System.Reactive.Disposables;
using JetBrains.Annotations;
using bravarex.Core.Common;
using bravarex.Core.Queue.Store;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Queue
{
    internal class QueueWatcher : IDisposable
    {
        private readonly IWatchableThread thread;
        private readonly CompositeDisposable musicWatchers;
        private readonly Action<IWatchableSnapshot<IMediaPreset>> snapshotCallback;
        
        private IStore<AppState>? store;
        private IStandardRoomWatcherMusic? music;
        private IDisposable? activeWatcher;
        private IDisposable? enabledWatcher;
        
        public QueueWatcher(IWatchableThread thread, [NotNull] Action<IWatchableSnapshot<IMediaPreset>> snapshotCallback)
        {
            this.thread = thread;
            this.snapshotCallback = snapshotCallback;
            // Holds the Repeat, Shuffle and Snapshot subscriptions, and Clear disposes all of them
            // together.
            musicWatchers = new CompositeDisposable(3);
        }
        
        public void SetStore(IStore<AppState>? store)
        {
            this.store = store;
        }
        public void SetMusic(IStandardRoomWatcherMusic? music)
        {
            thread.Assert();
            this.music = music;
            // Tears down the whole previous chain before switching music sources, so no old
            // subscription can dispatch for the wrong room.
            musicWatchers.Clear();
            enabledWatcher?.Dispose();
            enabledWatcher = null;
            activeWatcher?.Dispose();
            activeWatcher = null;
            if (music == null) 
            {
                UpdateOnRoomNotPresent();
            }
            else 
            {
                UpdateOnRoomPresent();
                return;
            }
        }
        
        private void UpdateOnRoomNotPresent()
        {
            Dispatch(new QueueAvailable(false));
            Dispatch(new QueueSetEditMode(false));
            Dispatch(new QueueRepeat(false));
            Dispatch(new QueueShuffle(false));
            
            // A null snapshot tells the consumer that no queue content is available.
            snapshotCallback?.Invoke(null!);
        }
        private void UpdateOnRoomPresent()
        {
            activeWatcher = music!.Active.ToObservable().Subscribe(OnActiveChanged);
        }
        /// <summary>
        /// Becoming inactive only drops the Enabled and inner subscriptions and dispatches nothing,
        /// so the store keeps its last values.
        /// </summary>
        private void OnActiveChanged(bool isActive)
        {
            musicWatchers.Clear();
            enabledWatcher?.Dispose();
            enabledWatcher = null;
            
            if (isActive)
            {
                enabledWatcher = music!.Enabled.ToObservable().Subscribe(OnEnabledChanged);
            }
        }
        private void OnEnabledChanged(bool isEnabled)
        {
            // Clears first so that repeated Enabled notifications never stack duplicate Repeat,
            // Shuffle or Snapshot subscriptions.
            musicWatchers.Clear();
            
            if (!isEnabled)
            {
                UpdateOnRoomNotPresent();
            }
            else
            {
                Dispatch(new QueueAvailable(true));
                musicWatchers.Add(music!.Repeat.ToObservable().Subscribe(repeat => { Dispatch(new QueueRepeat(repeat)); }));
                musicWatchers.Add(music!.Shuffle.ToObservable().Subscribe(shuffled => { Dispatch(new QueueShuffle(shuffled)); }));
                musicWatchers.Add(music!.Snapshot.ToObservable().Subscribe(snapshotCallback));
            }
        }
        
        private void Dispatch(IAction action) => store?.Dispatch(action);
        
        /// <summary>
        /// Disposes the CompositeDisposable itself rather than clearing it, so in Rx anything added
        /// to it afterwards is disposed immediately.
        /// </summary>
        public void Dispose()
        {
            musicWatchers.Dispose();
            enabledWatcher?.Dispose();
            enabledWatcher = null;
            activeWatcher?.Dispose();
            activeWatcher = null;
            music = null;
            store = null;
            GC.SuppressFinalize(this);
        }
    }
}
