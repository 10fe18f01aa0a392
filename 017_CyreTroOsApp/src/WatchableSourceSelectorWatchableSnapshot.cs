/*
 * Publishes a preset snapshot that is re-wrapped whenever the underlying snapshot or the group's
 * current source changes, marking presets as playing only while the group is on this source. It
 * starts with an empty wrapper whose Total is zero.
 */
using System;
using System.Reactive.Linq;

namespace CyreTro.Os.App
{
    // Transforms an updateable input source snapshot into an updating snapshot.
    internal class WatchableSourceSelectorWatchableSnapshot : IDisposable
    {
        private readonly DisposeHandler disposeHandler;
        readonly IWatchableThread thread;
        readonly Watchable<IWatchableSnapshot<IMediaPreset>> watchableSourceSelectorSnapshot;
        ITopologySource source;
        IWatchable<IWatchableSnapshot<IMediaPreset>> watchableSnapshot;

        IDisposable watcher;

        public WatchableSourceSelectorWatchableSnapshot(IWatchableThread thread, ITopologySource source, IWatchable<IWatchableSnapshot<IMediaPreset>> watchableSnapshot)
        {
            this.disposeHandler = new DisposeHandler();
            this.thread = thread;
            this.source = source;
            this.watchableSnapshot = watchableSnapshot;
            // This initial value stands until the first combined emission, and Rx CombineLatest
            // emits only after both inputs have produced a value.
            watchableSourceSelectorSnapshot = new Watchable<IWatchableSnapshot<IMediaPreset>>(this.thread, "Snapshot", new SourceSelectorWatchableSnapshot());
            watcher =
                this.watchableSnapshot
                    .ToObservable()
                    .CombineLatest(
                        this.source.Group.GroupSource
                            .ToObservable(),
                        (_snapshot, _source) =>
                        {
                            return new
                            {
                                Snapshot = _snapshot,
                                Source = _source
                            };
                        })
                        .Subscribe(r =>
            {
                // The playing flag compares the group's source with this source by reference; when
                // the group is on another source, playing is false and every wrapped preset
                // reports Playing false.
                watchableSourceSelectorSnapshot.Update(new SourceSelectorWatchableSnapshot(this.source, r.Source == this.source, r.Snapshot));
            });
        }

        public void Dispose()
        {
            disposeHandler.Dispose();
            // The Rx subscription is disposed on the watchable thread, and the published watchable
            // is then disposed directly.
            thread.Execute(() =>
            {
                watcher.Dispose();
            });
            watchableSourceSelectorSnapshot.Dispose();
        }

        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot
        {
            get
            {
                using (disposeHandler.Lock())
                    return watchableSourceSelectorSnapshot;
            }
        }
    }
}
