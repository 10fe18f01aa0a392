/*
 * Keeps actions snapshots in memory keyed by a source id, logging each add and each removal.
 */
using System.Collections.Generic;
using CyreTro.Os.App;
using meldaTo;

namespace bravarex.Core.Common.ViewModels.Actions.Model
{
    internal class ActionsSnapshotManager : IActionsSnapshotManager
    {
        private readonly ILog log;
        private readonly Dictionary<string, IActionsSnapshot> snapshotCache;

        public ActionsSnapshotManager(ILog log)
        {
            this.log = log;
            snapshotCache = new Dictionary<string, IActionsSnapshot>();
        }

        internal IEnumerable<IActionsSnapshot> Snapshots => snapshotCache.Values;

        public void Register(string snapshotSourceId, IActionsSnapshot snapshot)
        {
            log.With(nameof(ActionsSnapshotManager), nameof(Register)).Write("Adding actions snapshot: {0}", snapshotSourceId);
            // Registering an id again replaces the earlier snapshot.
            snapshotCache[snapshotSourceId] = snapshot;
        }

        public IActionsSnapshot Fetch(string snapshotSourceId)
        {
            // An id that was never registered, or was cleared, makes the indexer throw
            // KeyNotFoundException.
            return snapshotCache[snapshotSourceId];
        }

        public void ClearSnapshot(string snapshotSourceId)
        {
            log.With(nameof(ActionsSnapshotManager), nameof(ClearSnapshot)).Write("Removing actions snapshot: {0}", snapshotSourceId);
            // Clearing an unknown id does nothing.
            snapshotCache.Remove(snapshotSourceId);
        }
    }
}
