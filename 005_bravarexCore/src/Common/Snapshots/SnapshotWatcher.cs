/*
 * Keeps a virtual snapshot in step with the snapshot held by a session model. Each value pushed
 * through UpdateSnapshot reaches OnNewSnapshot through a watcher, which feeds it to the virtual
 * snapshot and reports it with its Alpha list to the caller's callback. Disposal detaches the
 * watcher first, then releases the session model and the virtual snapshot.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using static CyreTro.Os.App.WatcherExtensions;

namespace bravarex.Core.Common.Snapshots;

internal class SnapshotWatcher<T> : ISnapshotWatcher<T>, IUpdateableSessionModel<T>
{
  private readonly IDisposable snapshotWatcher;
  private readonly SessionModel<T> sessionModel;

  private readonly Action<IVirtualSnapshot<T>, IEnumerable<uint>> onSnapshotUpdatedCallback;

  private IUpdateableVirtualSnapshot<T> currentSnapshot;

  public SnapshotWatcher(
      Func<T, T, bool> itemComparer,
      IWatchableThread watchableThread,
      Action<IVirtualSnapshot<T>, IEnumerable<uint>> onSnapshotUpdatedCallback,
      Func<T> createDefaultItem,
      VirtualSnapshotConfiguration snapshotConfiguration)
  {
    sessionModel = new SessionModel<T>(watchableThread);
    this.onSnapshotUpdatedCallback = onSnapshotUpdatedCallback;
    // The virtual snapshot is created before the watcher is attached, so OnNewSnapshot finds it
    // set.
    currentSnapshot = new VirtualSnapshot<T>(watchableThread, itemComparer, snapshotConfiguration);

    snapshotWatcher = sessionModel.Snapshot.CreateWatcher(OnNewSnapshot);
  }

  public IWatchable<INeverNull<IWatchableSnapshot<T>>> Snapshot => sessionModel.Snapshot;

  public void UpdateSnapshot(IWatchableSnapshot<T> snapshot)
  {
    sessionModel.UpdateSnapshot(snapshot);
  }

  protected virtual void OnNewSnapshot(INeverNull<IWatchableSnapshot<T>> snapshot, bool isInitial)
  {
    if (currentSnapshot is not null)
    {
      currentSnapshot.UpdateSnapshot(snapshot.Value);
      if (snapshot.Value is not null)
      {
        onSnapshotUpdatedCallback(currentSnapshot, snapshot.Value.Alpha);
      }
      else
      {
        // A null snapshot value is reported as a default snapshot with a default Alpha.
        onSnapshotUpdatedCallback(default, default);
      }
    }
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing)
  {
    if (disposing)
    {
      // The watcher is disposed before the objects it feeds, and nulling currentSnapshot makes
      // OnNewSnapshot skip any later call.
      snapshotWatcher.Dispose();
      sessionModel.Dispose();
      if (currentSnapshot is not null)
      {
        currentSnapshot.Dispose();
        currentSnapshot = null;
      }
    }
  }
}
