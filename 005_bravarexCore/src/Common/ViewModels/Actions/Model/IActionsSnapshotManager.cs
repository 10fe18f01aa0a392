/*
 * An internal registry stores action snapshots under a snapshot source id and can fetch or clear
 * them by that id. Each snapshot reports a total and reads its contents asynchronously, as datums
 * or as presets, on a given watchable thread with a cancellation token.
 */
using CyreTro.Os.App;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace bravarex.Core.Common.ViewModels.Actions.Model
{
    internal interface IActionsSnapshotManager
    {
        void Register(string snapshotSourceId, IActionsSnapshot snapshot);

        IActionsSnapshot Fetch(string snapshotSourceId);

        void ClearSnapshot(string snapshotSourceId);
    }

    public interface IActionsSnapshot
    {
        uint Total { get; }

        Task<IEnumerable<IMediaDatum>> ReadAsDatums(IWatchableThread thread, CancellationToken cancellationToken);

        Task<IEnumerable<IMediaPreset>> ReadAsPresets(IWatchableThread thread, CancellationToken cancellationToken);
    }
}
