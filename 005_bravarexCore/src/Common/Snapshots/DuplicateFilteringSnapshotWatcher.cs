/*
 * Optionally strips duplicate media items from each new snapshot before the base watcher sees it.
 * With filtering on and a non-empty snapshot, OnNewSnapshot reads all items in the background. If
 * the first item is an album, it drops duplicates with the given comparer and shrinks each
 * alpha-map group to match; otherwise the original snapshot is kept. The result is handed to the
 * watchable thread and delivered only if no newer snapshot or Dispose has cancelled the shared
 * token source in the meantime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using bravarex.Core.Support.Extensions;
using meldaTo;
using CyreTro.MediaEndpoint;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using MvxIoCProvider = MvvmCross.Mvx;

namespace bravarex.Core.Common.Snapshots
{
    internal class DuplicateFilteringSnapshotWatcher : SnapshotWatcher<IMediaDatum>
    {
        private readonly bool shouldFilter;
        private readonly uint snapshotSize;
        private readonly IWatchableThread thread;
        private readonly IEqualityComparer<IMediaDatum> comparer;
        /// <summary>
        /// Belongs to the read for the latest non-empty snapshot; cancelling it makes that read's
        /// result drop out instead of being delivered.
        /// </summary>
        private CancellationTokenSource tokenSource;

        public DuplicateFilteringSnapshotWatcher(Func<IMediaDatum, IMediaDatum, bool> itemComparer,
            IWatchableThread watchableThread,
            Action<IVirtualSnapshot<IMediaDatum>, IEnumerable<uint>> onSnapshotUpdatedCallback,
            Func<IMediaDatum> createDefaultItem, VirtualSnapshotConfiguration snapshotConfiguration,
            bool shouldFilter, IEqualityComparer<IMediaDatum> comparer)
            : base(itemComparer, watchableThread, onSnapshotUpdatedCallback, createDefaultItem, snapshotConfiguration)
        {
            this.thread = watchableThread;
            this.shouldFilter = shouldFilter;
            this.comparer = comparer;
            snapshotSize = snapshotConfiguration.MaxSnapshotSize;
            tokenSource = new CancellationTokenSource();
        }

        protected override void OnNewSnapshot(INeverNull<IWatchableSnapshot<IMediaDatum>> snapshot, bool isInitial)
        {
            if (!shouldFilter || snapshot?.Value == null)
            {
                base.OnNewSnapshot(snapshot, isInitial);
                return;
            }

            if (snapshot.Value.Total == 0)
            {
                // An empty snapshot is forwarded at once, after cancelling any older read so its
                // result cannot arrive after this one; the source stays cancelled until the next
                // non-empty snapshot replaces it.
                tokenSource?.Cancel();
                base.OnNewSnapshot(snapshot, isInitial);
                return;
            }

            // Any read still running for an older snapshot is cancelled, and each snapshot gets a fresh token source.
            tokenSource?.Cancel();
            tokenSource = new CancellationTokenSource();

            var token = tokenSource.Token;

             // Alpha Map used to drive JumpToFirstWithMatchingKey color banding
            var snapshotAlphamap = snapshot.Value.Alpha;

            // Passing the token and NotOnCanceled keeps the continuation from running when the
            // read is cancelled or the token fires before the continuation starts.
            snapshot.Value.ReadChunked(50, token)
                .ContinueWith(t =>
                {
                    // Starts as the original snapshot, so a faulted read or an exception while
                    // filtering still delivers it unchanged.
                    Action callbackAction = () => base.OnNewSnapshot(snapshot, isInitial);
                    
                    if (t.IsFaulted)
                    {
                        MvxIoCProvider.IoCProvider.Resolve<ILog>().With(nameof(DuplicateFilteringSnapshotWatcher),
                            nameof(OnNewSnapshot)).Write("Failed to read snapshot contents for filtering. Original snapshot will be provided.", t.Exception.GetBaseException());
                    }
                    else
                    {
                        var items = t.Result;
                        
                        // check the first item is an album - if not don't do requested filtering
                        try
                        {
                            var firstItemIsAlbum = (items.Any() ? items.ElementAt(0) : null).IsAlbum();

                            if (firstItemIsAlbum)
                            {
                                var filteredItems = items
                                    .Distinct(comparer)
                                    .ToList();

                                // Each group of the original alpha map keeps the count of its items
                                // that Distinct keeps, so its positions line up with the filtered
                                // list.
                                var firstOccurrences = new HashSet<IMediaDatum>(comparer);
                                // HashSet.Add returns true only for an item not seen before, so
                                // kept marks exactly the items Distinct keeps, at their original
                                // positions.
                                var kept = items.Select(firstOccurrences.Add).ToList();
                                var groupStart = 0;
                                // groupStart moves as a side effect, so ToList must run this once
                                // and in order. Example: items A,A,B,C,C with groups 2,3 give kept
                                // T,F,T,T,F; the groups keep 1 and 2, so the map becomes 1,2 for
                                // the list A,B,C. A null map stays null.
                                var filteredAlphamap = snapshotAlphamap?.Select(groupCount =>
                                {
                                    var keptCount = (uint)kept.Skip(groupStart).Take((int)groupCount).Count(isKept => isKept);
                                    groupStart += (int)groupCount;
                                    return keptCount;
                                }).ToList();

                                var filteredSnapshot = new WrappedSnapshot(filteredItems, filteredAlphamap);
                                callbackAction = () => base.OnNewSnapshot(new NeverNull<IWatchableSnapshot<IMediaDatum>>(filteredSnapshot), isInitial);
                            }
                        }
                        catch (Exception e)
                        {
                            MvxIoCProvider.IoCProvider.Resolve<ILog>().With(nameof(DuplicateFilteringSnapshotWatcher),
                                    nameof(OnNewSnapshot))
                                .Write("Failed to filter contents correctly. Callback back with original snapshot.", e);
                        }
                        
                        
                    }

                    // The token is checked again when the scheduled action runs, since a newer
                    // snapshot or Dispose may have cancelled it after this continuation began.
                    thread.Schedule(() =>
                    {
                        if (!token.IsCancellationRequested)
                        {
                            callbackAction();
                        }
                    });
                }, token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        protected override void Dispose(bool disposing)
        {
            // Cancelling stops a pending read from reaching the base watcher after disposal;
            // nulling the field makes a repeated Dispose skip this block.
            if (disposing && tokenSource != null)
            {
                tokenSource.Cancel();
                tokenSource.Dispose();
                tokenSource = null;
            }
            
            base.Dispose(disposing);
        }

        private class WrappedSnapshot : IWatchableSnapshot<IMediaDatum>
        {
            private readonly ListSnapshot<IMediaDatum> snapshot;
            private readonly IEnumerable<uint> alphamap;

            public WrappedSnapshot(IReadOnlyList<IMediaDatum> items, IEnumerable<uint> alphamap)
            {
                snapshot = new ListSnapshot<IMediaDatum>(items);
                this.alphamap = alphamap;
            }
            
            public uint Total => snapshot.Total;
            public IEnumerable<uint> Alpha => alphamap;

            public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<IMediaDatum>> aCallback)
            {
                // Each inner fragment is rewrapped as a WatchableFragment starting at the
                // requested index; the two further callbacks that ListSnapshot.Read takes are
                // given empty bodies.
                snapshot.Read(aIndex, aCount, aCancellationToken, frag =>
                {
                    var fragment = new WatchableFragment<IMediaDatum>(aIndex, frag.Data);
                    aCallback(fragment);
                }, _ => { }, () => { });
            }
        }
    }
}
