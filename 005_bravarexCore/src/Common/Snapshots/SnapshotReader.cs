/*
 * Reads items from a watchable snapshot in chunks on a watchable thread, capping the total at the
 * smaller of a caller-given maximum and the snapshot's own total. ScheduleFetch aligns a request
 * to the start of its chunk, records the indexes it covers so the same chunk start is not fetched
 * twice, and hands a copy of the items to FetchCallback. ReadAhead picks the neighbouring chunk
 * when the requested index sits near a chunk edge. Dispose cancels the shared token and stops
 * further callbacks.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static CyreTro.Os.App.WatchableThreadExtensions;

namespace bravarex.Core.Common.Snapshots;

public class SnapshotReader<T> : ISnapshotReader<T>, IDisposable
{
  /// <summary>
  /// Fraction of a chunk that counts as near either edge for read-ahead.
  /// </summary>
  internal const float kReadAheadThreshhold = 0.3f;

  private readonly uint snapshotSize;
  private readonly int lowerChunkBound, upperChunkBound;
  private readonly bool readAheadEnabled;
  private readonly IWatchableThread thread;
  private readonly DisposeHandler disposeHandler;
  /// <summary>
  /// ScheduleFetch checks only a fetch's start index against this set, but adds every index that
  /// fetch covers.
  /// </summary>
  private readonly HashSet<uint> indexesFetched;
  private readonly IWatchableSnapshot<T> snapshot;
  private readonly CancellationTokenSource cancellationTokenSource;

  public SnapshotReader(IWatchableThread thread, IWatchableSnapshot<T> snapshot, int readChunkSize, uint maxSize = uint.MaxValue, bool readAheadEnabled = true)
  {
    this.thread = thread;
    this.snapshot = snapshot;
    ReadChunkSize = readChunkSize;
    this.readAheadEnabled = readAheadEnabled;

    disposeHandler = new DisposeHandler();
    indexesFetched = new HashSet<uint>();
    cancellationTokenSource = new CancellationTokenSource();

    // disposeHandler must already be set here, because GetSnapshotSize reads the snapshot total
    // through it.
    snapshotSize = GetSnapshotSize(maxSize);
    // With a chunk size of 100, the lower bound is 30 and the upper bound is 70, so offsets 0–30
    // and 70–99 trigger read-ahead.
    lowerChunkBound = (int)(ReadChunkSize * kReadAheadThreshhold);
    upperChunkBound = ReadChunkSize - lowerChunkBound;
  }

  public uint Total => snapshotSize;

  public int ReadChunkSize { get; }

  public IWatchableSnapshot<T> Snapshot => snapshot;

  public Action<Exception> ErrorCallback { private get; set; }

  public Action<uint, IList<T>> FetchCallback { private get; set; }

  internal void Read(uint index, uint count, Action<IWatchableFragment<T>> readCallback)
  {
    // A request past the total is reported through ErrorCallback, and a zero count schedules
    // nothing.
    if (index + count > Total)
    {
      ErrorCallback?.Invoke(new InvalidOperationException($"Attempting to read more than snapshot total: Index:{index}, Count: {count}, Total: {Total}"));
    }

    if (count > 0)
    {
      thread.ScheduleWhenNotDisposed(disposeHandler, () => ReadSnapshot(index, count, readCallback));
    }
  }

  public void ScheduleFetch(uint startingIndex, uint count)
  {
    // Example: chunk size 100, start 250, count 100 and snapshot size 260 give readIndex 200 and a
    // trimmed count of 60.
    uint offsetStartingIndex = startingIndex % (uint)ReadChunkSize;
    uint readIndex = startingIndex - offsetStartingIndex;

    var distanceFromEndOfSnapshot = readIndex + count > snapshotSize ? snapshotSize - readIndex : count;

    // If readIndex lies past the end, snapshotSize - readIndex wraps to a huge uint, and the upper
    // check rejects it.
    if (!indexesFetched.Contains(readIndex) && distanceFromEndOfSnapshot > 0 && distanceFromEndOfSnapshot <= snapshotSize)
    {
      for (uint n = 0; n < distanceFromEndOfSnapshot; n++) indexesFetched.Add(readIndex + n);

      Read(readIndex, distanceFromEndOfSnapshot, (result) =>
      {
        // The items are copied into a list before the cancellation check and passed to
        // FetchCallback with the chunk start.
        var contents = result.Data.ToList();
        if (!cancellationTokenSource.Token.IsCancellationRequested)
        {
          disposeHandler.WhenNotDisposed(() => { FetchCallback?.Invoke(readIndex, contents); });
        }
      });
    }
  }

  public void ReadAhead(int requestedIndex)
  {
    if (readAheadEnabled)
    {
      // Example with chunk size 100: index 120 (offset 20) prefetches chunk 0, index 275 (offset
      // 75) prefetches chunk 300, and index 250 fetches nothing.
      int offset = requestedIndex % ReadChunkSize;
      int candidateIndex = int.MinValue;
      if (offset <= lowerChunkBound)
      {
        candidateIndex = requestedIndex - offset - ReadChunkSize;
      }
      else if (offset >= upperChunkBound)
      {
        candidateIndex = requestedIndex - offset + ReadChunkSize;
      }

      // The neighbouring chunk must start at zero or later and end strictly before the total.
      if (candidateIndex != int.MinValue && candidateIndex >= 0 && candidateIndex + ReadChunkSize < snapshotSize)
      {
        ScheduleFetch((uint)candidateIndex, (uint)ReadChunkSize);
      }
    }
  }

  private uint GetSnapshotSize(uint maxSize)
  {
    uint max = maxSize;
    // With no snapshot the total stays uint.MaxValue, so maxSize alone decides the size.
    uint reportedSize = uint.MaxValue;

    if (snapshot != null)
    {
      disposeHandler.WhenNotDisposed(() => { reportedSize = snapshot.Total; });
    }

    return Math.Min(max, reportedSize);
  }

  private void ReadSnapshot(uint startIndex, uint numberOfItems, Action<IWatchableFragment<T>> readCallback)
  {
    try
    {
      // Each fragment reaches readCallback only while the reader is not disposed, and exceptions
      // thrown by this call go to ErrorCallback.
      snapshot.Read(startIndex, numberOfItems, cancellationTokenSource.Token, (frag) =>
          {
            disposeHandler.WhenNotDisposed(() => { readCallback(frag); });
          });
    }
    catch (Exception ex)
    {
      ErrorCallback?.Invoke(ex);
    }
  }

  #region IDisposable Support

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing)
  {
    if (disposing)
      disposeHandler.WhenNotDisposed(() =>
      {
        // The token is cancelled before its source is disposed, so in-flight reads and the fetch
        // callback can see the cancellation.
        cancellationTokenSource.Cancel();
        cancellationTokenSource.Dispose();
        disposeHandler.Dispose();
      });
  }
  #endregion
}
