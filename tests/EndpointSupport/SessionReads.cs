using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace Tests.EndpointSupport
{
    public static class SessionReads
    {
        /// <summary>Makes the request on the watchable thread and reads the whole (first) snapshot it gives.</summary>
        public static Task<List<IMediaDatum>> Read(IWatchableThread thread, IMediaEndpointSession session, Action<Action> request)
        {
            var result = new TaskCompletionSource<List<IMediaDatum>>();
            thread.Schedule(() =>
            {
                // Set before the request, so an error raised while it runs fails the task instead
                // of leaving it pending.
                session.Error = e => result.TrySetException(e);
                // TrySet means only the first result or error counts; later ones are ignored.
                request(() => session.Snapshot.Read(0, session.Snapshot.Total, CancellationToken.None, f => result.TrySetResult(f.Data.ToList())));
            });
            return result.Task;
        }
    }
}
