using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Common.Support;
using bravarex.Core.Support;
using MvvmCross;
using MvvmCross.Base;
using meldaTo;
using CyreTro.Os.App;
using Range = Core.Common.Support.Range;

namespace bravarex.Core.Common.Snapshots;

/// <summary>
/// A virtual snapshot for an CyreTro endpoint, that will serve items of the underlying snapshot it is linked to.
/// 
/// The implementation is a wrapper around <see cref="SnapshotReader{TData}"/> and provides an index-based indexer
/// that will make reads whilst a collection of changes broadcasted to its consumer.
///
/// The implementation provides an <see cref="INotifyCollectionChanged"/> instance to allow for consumers
/// to receive collection changes as the underlying set of media is read incrementally with read aheads etc.
///
/// This implementation comes with a set of tuning parameters:
///   - Max snapshot size
///   - Use resetting threshold checking (enable differential vs BFR)
///   - Use change detection (diff vs BFR)
/// </summary>
internal class VirtualSnapshot<T> : IUpdateableVirtualSnapshot<T>
{
    /// <summary>
    /// Number of items requested per fetch. A chunk shorter than this that ends before Count means
    /// the underlying data ran out early (see ReaderCallback).
    /// </summary>
    private const int kReadChunkSize = 50;
    private const string kCountProperty = "Count";
    private const string kItemsProperty = "Item[]";
    
    /// <summary>
    /// The percentage of items within a snapshot that needs to change before a reset is performed.
    ///
    /// So when 25% of the loaded snapshot has changed (e.g 50 of 200 items), then a reset of the
    /// underlying collection will be raised.
    /// </summary>
    private const float kResetThresholdPercentage = 0.25f;
    
    private readonly ILog log;
    private readonly uint maxSnapshotSize;
    private readonly IWatchableThread thread;
    private readonly Func<T, T, bool> itemComparer;
    private readonly DisposeHandler disposeHandler;
    private readonly bool useResetThresholdChecking;
    private readonly bool useSnapshotChangeDetection;
    private readonly Action<Exception> onErrorCallback;
    private readonly IMvxMainThreadAsyncDispatcher asyncDispatcher;
    private readonly CancellationTokenSource cancellationTokenSource;
    /// <summary>
    /// Cancelled by the next UpdateSnapshot, so a change-detection read of an older snapshot
    /// cannot write into the items of a newer one.
    /// </summary>
    private CancellationTokenSource changeDetectionTokenSource;

    /// <summary>
    /// Starts at reader.Total and can shrink in ReaderCallback when a short chunk arrives. The
    /// items array keeps its length, so Count can be less than items.Length.
    /// </summary>
    private int count;
    /// <summary>
    /// A null slot means the item has not been read yet. FetchItem and the change detection in
    /// UpdateSnapshot both rely on this.
    /// </summary>
    private T[] items;
    private ISnapshotReader<T> reader;


    public VirtualSnapshot(
        IWatchableThread thread, 
        Func<T, T, bool> itemComparer,
        VirtualSnapshotConfiguration configuration)
    {
        this.thread = thread;
        this.itemComparer = itemComparer;
        onErrorCallback = configuration.ErrorCallback;
        maxSnapshotSize = configuration.MaxSnapshotSize;
        useResetThresholdChecking = configuration.UseResetThresholdChecking;
        useSnapshotChangeDetection = configuration.UseChangeDetection;
        
        log = Mvx.IoCProvider.Resolve<ILog>();
        asyncDispatcher = Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>();
        
        items = new T[0];
        disposeHandler = new DisposeHandler();
        cancellationTokenSource = new CancellationTokenSource();
    }
    

    public IWatchableSnapshot<T> Snapshot { get; private set; }
        
    public int Count => count;

    public T this[int index] => FetchItem(index);

    public IEnumerator<T> GetEnumerator()
    {
        throw new NotSupportedException("A virtual snapshot can't be enumerated");
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        throw new NotSupportedException("A virtual snapshot can't be enumerated");
    }

    public bool IsReadOnly => true;

    public bool IsSynchronized => false;

    public object SyncRoot => null;

    public bool IsFixedSize => true;

    public event NotifyCollectionChangedEventHandler CollectionChanged;
    
    /// <summary>
    /// Swaps in a new snapshot and tells consumers either nothing, a Reset, or per-index Replace
    /// events. The old reader is dropped and count zeroed first, so FetchItem cannot schedule reads
    /// against the previous snapshot while this runs.
    /// </summary>
    public void UpdateSnapshot(IWatchableSnapshot<T> newSnapshot)
    {
        var previousSnapshot = Snapshot;
        Snapshot = newSnapshot;
        
        // Dispose of the old reader, and make sure we just assume the worst.
        reader?.Dispose();
        reader = null;
        count = 0;
        changeDetectionTokenSource?.Cancel();
        changeDetectionTokenSource?.Dispose();
        changeDetectionTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationTokenSource.Token);

        // Handle when the source it hosting no datapoints, or all has been exhausted.
        if (previousSnapshot is null && newSnapshot is null)
        {
            return;
        }

        if (previousSnapshot is not null && newSnapshot is null)
        {
            items = new T[0];
            RaiseCollectionChangedSafe(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            return;
        }
        
        // Count comes from the reader, while the items array below is sized from
        // newSnapshot.Total.
        reader = CreateSnapshotReader(thread, newSnapshot, kReadChunkSize, maxSnapshotSize, true);
        reader.FetchCallback = ReaderCallback;
        reader.ErrorCallback = LogError;
        count = (int)reader.Total;

        // Handle when we had no underlying datapoints, and now we do (probably a search, radio sample...)
        if (previousSnapshot is null && newSnapshot is not null)
        {
            // A fresh all-null array, so every index fetches on first access.
            items = new T[newSnapshot.Total];
            RaiseCollectionChangedSafe(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            return;
        }
        
        // Check if we need to check for difference in consecutive snapshots. This can be consuming so if disabled, reset collection.
        var totalHasChanged = previousSnapshot.Total != newSnapshot.Total;
        var performChangeDetection = useSnapshotChangeDetection; 
                            
        // Check if we're maybe dealing with a local cached search that just wasn't cleared properly.
        var betweenSearchAndDisabled = (previousSnapshot.Alpha is null && newSnapshot.Alpha is not null) || 
                                       (previousSnapshot.Alpha is not null && newSnapshot.Alpha is null);

        if (!performChangeDetection || totalHasChanged || betweenSearchAndDisabled)
        {
            // The cached items are discarded, and consumers reload from scratch after the Reset.
            items = new T[newSnapshot.Total];
            RaiseCollectionChangedSafe(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            return;
        }

        // Fetch currently loaded snapshot so that we can calculate the change-set of what is now different.
        var currentlyRead = -1;
        // Only the contiguous prefix read from index 0 is compared. Items cached after the first
        // gap are not checked.
        for (var i = 0; i < items.Length; i++)
        {
            // We're looking for the first datum that isn't read yet.
            if (items[i] is null)
            {
                currentlyRead = i;
                break;
            }
        }
        
        // If we couldn't find an unread element, then we've read it all.
        if (currentlyRead < 0)
        {
            currentlyRead = items.Length;
        }
        
        // Don't try to read empty snapshots...
        if (currentlyRead == 0)
        {
            // Nothing was read from the start, so there is nothing to compare. A fetch the list
            // asked for went with the old reader, so the list is told to read afresh.
            RaiseCollectionChangedSafe(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            return;
        }
        
        // E.g. 200 items read gives a threshold of 50. With 1 to 3 items read the threshold
        // truncates to 0, so the first change found already triggers a Reset.
        var changeThreashold = (int)(currentlyRead * kResetThresholdPercentage);
        
        // ReadChunked completes asynchronously. The catch only sees exceptions thrown while
        // starting the read. The continuation runs only after a successful read and not once
        // Dispose or a later update has cancelled the token. A failed read raises no event.
        try
        {
            // Read the currently read portion of the newSnapshot and compare it with the current to identify changes.
            newSnapshot.ReadChunked(thread, (uint) currentlyRead, changeDetectionTokenSource.Token)
            
                // If we read them successfully, then try to compare them - if something changes, then flush it to the user.
                .ContinueWith(t =>
                {
                    var read = new List<T>(t.Result);
                    // Taken before items is overwritten on the next line, so the comparison runs
                    // against the previous values.
                    var cachedCopy = new List<T>(items);
                    var indexes = new List<int>();
                    
                    // Load it into the managed datum list: we will only return the portions that get read as part of the reader
                    read.CopyTo(items, 0);
                    
                    for (var i = 0; i < currentlyRead; i++)
                    {
                        // We found a changed item, add it to the list of changes in the new snapshot.
                        if (!itemComparer(read[i], cachedCopy[i]))
                        {
                            indexes.Add(i);

                            // If we enabled the reset-threshold check, then we break if we found too many changes. 
                            if (useResetThresholdChecking && indexes.Count >= changeThreashold)
                            {
                                // Once the threshold is reached a Reset is certain, so there is no
                                // need to scan further.
                                break;
                            }
                        }
                    }

                    if (indexes.Any())
                    {
                        if (useResetThresholdChecking && indexes.Count >= changeThreashold)
                        {
                            RaiseCollectionChangedSafe(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        }
                        else
                        {
                            foreach (var index in indexes)
                            {
                                var newItem = cachedCopy[index];
                                var oldItem = read[index];
                                RaiseCollectionChangedSafe(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, oldItem, newItem, index));
                            } 
                        }
                    }
                    
                }, changeDetectionTokenSource.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }
        catch (Exception exception)
        {
            log.With(nameof(VirtualSnapshot<T>), nameof(UpdateSnapshot)).Write("Failed to read snapshot contents");
            onErrorCallback?.Invoke(exception);
        }
    }


    /// <summary>
    /// Virtual so a subclass can supply its own reader. UpdateSnapshot always passes true for
    /// read-ahead.
    /// </summary>
    protected virtual ISnapshotReader<T> CreateSnapshotReader(
        IWatchableThread thread, 
        IWatchableSnapshot<T> newSnapshot,
        int readChunkSize, 
        uint maxSnapshotSize, 
        bool enableReadAhead)
    {
        return new SnapshotReader<T>(thread, newSnapshot, readChunkSize, maxSnapshotSize, enableReadAhead);
    }


    /// <summary>
    /// Runs when the reader delivers a chunk starting at newIndex. The chunk must fit inside items,
    /// as the assert below checks.
    /// </summary>
    private void ReaderCallback(uint newIndex, IList<T> newItems)
    {
        // A read request has been made and we want to feed it to the cache.
        // The datum in the list will not overlap with what is already cached: so just populate it.
        var newIndexExceedsMaxSnapshot = newIndex > maxSnapshotSize;
        // Chunks starting past maxSnapshotSize are dropped with a warning, and nothing is cached
        // or raised.
        if (newIndexExceedsMaxSnapshot)
        {
            log.With(nameof(VirtualSnapshot<T>), nameof(ReaderCallback))
                .Write("WARNING: Read callback for contents outside of a constrained snapshot.");
            return;
        }

        // Caps the chunk length, not its end index. E.g. a 50-item chunk with a limit of 1000
        // copies 50.
        var maxItemsToCopy = (int) Math.Min(maxSnapshotSize, newItems.Count);
        var removedItems = new List<T>(maxItemsToCopy);
        
        // Captures the previous slot values, normally null, before the copy below overwrites them.
        for (uint i = 0; i < maxItemsToCopy; i++)
        {
            removedItems.Add(items[i + newIndex]);
        }

        Do.Assert(items.Length >= newIndex + maxItemsToCopy, "Not enough space to copy incoming items.");
        newItems.CopyTo(items, (int)newIndex);
        
        // We need to limit the size of the range we remove.
        var updatedReadRange = newItems;
        // Trims the list reported in the event to the capped length.
        if (maxItemsToCopy < newItems.Count)
        {
            updatedReadRange = new List<T>(maxItemsToCopy);
            for (var i = 0; i < maxItemsToCopy; i++)
            {
                updatedReadRange.Add(newItems[i]);
            }
        }

        var replaceArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
            updatedReadRange as IList, removedItems as IList, (int) newIndex);
        
        RaiseCollectionChangedSafe(replaceArgs);
        
        // When we read exactly the read ahead chunk size element, we create an empty disposable cell in our managed memory struct (items)
        // which we just filled out, but underlying snapshot doesn't know about. Therefore, if we read these exact items, and now have reached the 
        // end of the underlying snapshot (total) we remove this dud entry one more time.
        if (newItems.Count < kReadChunkSize && (newIndex + newItems.Count) < Count)
        {
            // E.g. Count 120 and a 15-item chunk at index 100 remove indexes 115..119 (5 items),
            // leaving Count at 115.
            var removeIndex = newIndex + newItems.Count;
            var removedRange = new List<T>(items.ElementsInRange(new Range((int) removeIndex, (uint)(Count - removeIndex))).ToList());
            var removeArgs = new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Remove,
                removedRange as IList, (int)removeIndex);
            
            RaiseCollectionChangedSafe(removeArgs);

            count -= removedRange.Count;
        }
    }


    private void LogError(Exception exception)
    {
        log.With(nameof(VirtualSnapshot<T>), nameof(LogError))
            .Write("Failed to read from the underlying snapshot. Error message reported:",
                exception.GetBaseException());
        
        onErrorCallback?.Invoke(exception);
    }

    /// <summary>
    /// Returns the cached value, or default(T) when the item is unread or the index is past the
    /// array. An unread item schedules a chunk fetch from that index, and the value arrives later
    /// as a Replace event. A negative index throws from the array access.
    /// </summary>
    private T FetchItem(int index)
    {
        var result = default(T);
        if (index < items.Length)
        {
            result = items[index];
            var requiresFetch = result is null;
            var hasReader = reader is not null;
            
            if (requiresFetch & hasReader)
            {
                reader.ScheduleFetch((uint)index, kReadChunkSize);            
            }

            if (hasReader)
            {
                // Read-ahead is triggered on every access while a reader exists, including for
                // items already cached.
                reader.ReadAhead(index);
            }
        }

        return result;
    }


    /// <summary>
    /// Events are always raised on the main thread. The token is checked both before dispatch and
    /// inside the dispatched action, so events queued before Dispose are dropped.
    /// </summary>
    private void RaiseCollectionChangedSafe(NotifyCollectionChangedEventArgs args)
    {
        var cancellationToken = cancellationTokenSource.Token;
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }
        
        asyncDispatcher.ExecuteOnMainThreadAsync(() =>
        {
            if (!cancellationToken.IsCancellationRequested)
            {
                CollectionChanged?.Invoke(this, args);
            }
        }, true);
    }


    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }


    /// <summary>
    /// Cancelling the token stops any pending change-detection continuation and any queued events.
    /// Emptying items makes FetchItem return default afterwards.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }
        
        disposeHandler.WhenNotDisposed(() =>
        {
            disposeHandler.Dispose();
                    
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();
        });

        reader?.Dispose();
        reader = null;

        items = new T[0];
    }

    #region Not Supported

    public int Add(object value)
    {
        throw new NotSupportedException("VirtualSnapshot doesn't support adding contents. It's readonly.");
    }

    public void Clear()
    {
        throw new NotSupportedException("VirtualSnapshot doesn't allow contents to be cleared manually");
    }

    public bool Contains(object value)
    {
        throw new NotSupportedException("VirtualSnapshot can't check if it contains an item.");
    }

    public int IndexOf(object value)
    {
        throw new NotSupportedException("VirtualSnapshot can't check if it contains an item.");
    }

    public void Insert(int index, object value)
    {
        throw new NotSupportedException("VirtualSnapshot doesn't support adding contents. It's readonly.");
    }

    public void Remove(object value)
    {
        throw new NotSupportedException("VirtualSnapshot doesn't support removing contents. It's readonly");
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException("VirtualSnapshot doesn't support removing contents. It's readonly");
    }

    public void CopyTo(Array array, int index)
    {
        throw new NotSupportedException("VirtualSnapshot can't be copied to anything.");
    }

    #endregion NotSupported
}
