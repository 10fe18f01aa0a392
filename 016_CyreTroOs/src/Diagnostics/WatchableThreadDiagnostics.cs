/*
 * Measures whether a watchable thread responds. Run schedules an action on it and waits up to five
 * seconds for that action to signal an event. It then reports one output with a status and the
 * elapsed time. Cancellation also signals the event, which ends the wait early and is reported as
 * eAborted.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace CyreTro.Os.Diagnostics
{
    public class WatchableThreadDiagnostics : IDiagnostics
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly string iId;
        private readonly string iName;

        public WatchableThreadDiagnostics(IWatchableThread aWatchableThread)
        {
            iWatchableThread = aWatchableThread;
            iId = "wt-diag";
            iName = "Watchable Thread";
        }

        public string Id { get { return iId; } }
        public string Name { get { return iName; } }

        public async Task<IEnumerable<IDiagnosticsOutput>> Run(CancellationToken aCancellationToken)
        {
            return await Task.Run(
                () => {
                    var start = DateTime.Now;
                    var waitHandle = new ManualResetEvent(false);
                    Action Invoked = () => waitHandle.Set();

                        aCancellationToken.Register(() => waitHandle.Set());
                        iWatchableThread.Schedule(Invoked);

                    // WaitOne returns true once the handle is set, either by the invoked action or
                    // by cancellation, and returns false after kTimeout. For example, an action
                    // run after 12 ms gives normal true and the summary "Invocation succeeded
                    // after 12 ms".
                    var normal = waitHandle.WaitOne(kTimeout);
                    var timeTaken = DateTime.Now - start;
                    var timeTakenString = timeTaken.TotalMilliseconds.ToString();
                    // Cancellation is checked first, so a cancelled run reports eAborted even
                    // though its wait returned true; otherwise a timeout gives eError.
                    var status
                        = aCancellationToken.IsCancellationRequested
                            ? EDiagnosticsStatus.eAborted
                            : (normal)
                                ? EDiagnosticsStatus.eOk
                                : EDiagnosticsStatus.eError;
                    return new[] {
                        new DiagnosticsOutput() {
                            Diagnostics = this,
                            Status = status,
                            Summary = String.Format($"Invocation {(normal ? "succeeded" : "did not run")} after {timeTakenString} ms")
                        }
                    };
                }
                , aCancellationToken
            );
        }

        private static TimeSpan kTimeout = TimeSpan.FromSeconds(5.0);
    }
}
