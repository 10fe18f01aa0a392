/*
 * Declares the load states and a data controller. The controller reports state changes as an
 * observable, can reload, detaches snapshot watchers, and exposes optional sorting and filtering
 * helpers, each guarded by a Can flag.
 */
using CyreTro.Os.App;
using System;

namespace bravarex.Core.Common.Snapshots.DataControllers
{

    public enum EDataControllerState { NoEndpoint, Loading, Error, ContentLoaded }

    public interface IDataController
    {
        string Id { get; }

        IObservable<EDataControllerState> State { get; }

        void Reload();

        void RemoveWatcher(IUpdateableSessionModel<IMediaDatum> watcher);

        bool CanPerformContentSorting { get; }
        ISortingDataController SortingDataController { get; }

        bool CanPerformContentFiltering { get; }
        IFilteringDataController FilteringDataController { get; }
    }
}
