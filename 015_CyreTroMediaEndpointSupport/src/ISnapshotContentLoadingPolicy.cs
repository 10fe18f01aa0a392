using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// How the whole contents of a snapshot are loaded (chunked, throttled, cached, sorted, filtered).
    /// </summary>
    public interface ISnapshotContentLoadingPolicy<TItem>
    {
        Task<IEnumerable<TItem>> LoadSnapshotContents(IWatchableSnapshot<TItem> snapshot, CancellationToken token);
    }
}
