/*
 * Three get-or-create methods, for list, match and browse content. Each is keyed by an endpoint id
 * plus a tag or a datum, and each takes the snapshot watcher to attach and a callback for errors.
 */
using CyreTro.Os.App;
using System;

namespace bravarex.Core.Common.Snapshots.DataControllers
{
    public interface IDataControllerFactory
    {
        IDataController GetOrCreateList(string endpointId, ITag tag, IUpdateableSessionModel<IMediaDatum> snapshotWatcher, Action<Exception> errorCallback);

        IDataController GetOrCreateMatch(string endpointId, ITag tag, ITag associatedSearchTab, IUpdateableSessionModel<IMediaDatum> snapshotWatcher, Action<Exception> errorCallback);

        IDataController GetOrCreateBrowse(string endpointId, IMediaDatum datum, IUpdateableSessionModel<IMediaDatum> snapshotWatcher, Action<Exception> errorCallback);
    }
}
