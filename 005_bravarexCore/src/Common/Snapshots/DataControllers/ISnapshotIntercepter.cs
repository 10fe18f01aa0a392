/*
 * Lets an implementation inspect each incoming snapshot and return a boolean for that update.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots.DataControllers
{
    internal interface ISnapshotIntercepter
    {
        bool InterceptSnapshotUpdate(IWatchableSnapshot<IMediaDatum> incomingSnapshot);
    }
}
