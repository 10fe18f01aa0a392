/*
 * Runs one update or recovery of a device through its update proxy and reports the outcome as an
 * EUpdateStatus. Start creates a watchdog per run, waits for a proxy through ProxyWatcher, invokes
 * Apply/Recover (V1, no job id) or Apply2/Recover2 (V2, returns a job id), then blocks until
 * UpdateProgressWatcher reports a result. A ProxyError 803 triggers one boot into the other mode
 * and a single retry. The same watchdog ends both the proxy wait and the progress wait. The
 * ProxyUpdateWatcher is owned here and fed by UpdateProxy; Dispose cancels any run in progress.
 */
namespace teldaBex.DeviceUpdates.Components
{
    using meldaTo;
    using CyreTro.Os.App;
    using CyreTro.Net.ControlPoint;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using lorbeTor.Topology.Updates;

    internal class UpdateWorker : IDisposable
    {
        /// <summary>
        /// Job id for V1 actions; UpdateProgressWatcher treats -1 as the V1 path.
        /// </summary>
        internal const int kNoJobId = -1;
        /// <summary>
        /// 803 leads to one boot into the other mode and a retry; 804 maps to
        /// TemporarilyUnavailable.
        /// </summary>
        internal const uint kProxyErrorCodeRequiresBootIntoAlternate = 803u;
        internal const uint kProxyErrorCodeTemporarilyUnavailable = 804u;
        /// <summary>
        /// Time limit passed to BootIntoOtherMode; a mutable static, so a change affects every
        /// instance.
        /// </summary>
        public static TimeSpan kDefaultWatchdogTimeout = TimeSpan.FromMinutes(3);
        private readonly ILog log;
        private readonly object lockObj;
        private readonly Func<IWatchdog> watchdogFactory;
        private readonly Action<string> jobMessageCallback;
        private readonly IInternalUpdatableDevice device;
        /// <summary>
        /// Owned by this worker and disposed with it; shared by every run.
        /// </summary>
        private readonly ProxyUpdateWatcher proxyUpdateWatcher;
        /// <summary>
        /// Cancelled by Dispose to abort a running Start.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        private bool disposed;

        public UpdateWorker(IInternalUpdatableDevice device, Func<IWatchdog> watchdogFactory, Action<string> jobMessageCallback, ILog log)
        {
            this.log = log;
            this.device = device;
            this.jobMessageCallback = jobMessageCallback;
            this.watchdogFactory = watchdogFactory;
            this.lockObj = new object();
            this.proxyUpdateWatcher = new ProxyUpdateWatcher(device);
            this.cancellationTokenSource = new CancellationTokenSource();
        }

        public Task<EUpdateStatus> Update()
        {
            // Update counts an already current device as success; Recover needs the executor or
            // the V2 job to finish.
            return this.Start(recover: false, succeedIfOnLatest: true);
        }

        public Task<EUpdateStatus> Recover()
        {
            return this.Start(recover: true, succeedIfOnLatest: false);
        }

        public void UpdateProxy(IProxyUpdate proxyUpdate)
        {
            this.proxyUpdateWatcher.UpdateProxy(proxyUpdate);
        }

        /// <summary>
        /// Returns an early status from invoking the action, the progress result, or Timeout.
        /// Throws OperationCanceledException when Dispose cancels during the progress wait.
        /// </summary>
        private async Task<EUpdateStatus> Start(bool recover, bool succeedIfOnLatest)
        {
            // Stays Timeout unless the progress callback overwrites it.
            EUpdateStatus result = EUpdateStatus.Timeout;
            ManualResetEventSlim waitHandleResult = new ManualResetEventSlim(false);
            IWatchdog watchdog = this.watchdogFactory();
            UpdateProgressWatcher progressWatcher = null;
            CancellationToken cancellationToken = this.cancellationTokenSource.Token;
            ProxyWatcher proxyWatcher = new ProxyWatcher(watchdog, this.proxyUpdateWatcher, cancellationToken);
            // Started before the proxy wait, so the same watchdog can cut short both the search
            // for a proxy and the later progress wait.
            watchdog.Start();

            try
            {
                Tuple<EUpdateStatus, int> v = await this.InvokeProxyActionWithReboot(recover, proxyWatcher, allowReboot: true);
                // Timeout, Failure or TemporarilyUnavailable from the invocation is returned
                // without watching progress.
                if (v.Item1 != EUpdateStatus.Success)
                {
                    return v.Item1;
                }

                // Item2 is the V2 job id or -1. The callback may run inside this constructor if
                // the outcome is already final, which only sets the handle early.
                progressWatcher = new UpdateProgressWatcher(watchdog, succeedIfOnLatest, this.proxyUpdateWatcher, r =>
                {
                    result = r;
                    this.log.With(nameof(UpdateWorker), "ProgressWatcherCallback").Write($"UpdateWorker: Update progress result: {r}");
                    waitHandleResult.Set();
                }, msg =>
                {
                    this.jobMessageCallback?.Invoke(msg);
                }, v.Item2, this.log);

                try
                {
                    // Blocks the current thread; besides a result, only cancellation ends it,
                    // since a watchdog timeout arrives through the callback.
                    waitHandleResult.Wait(cancellationToken);
                }
                catch (OperationCanceledException) { }

                // The swallowed cancellation is rethrown after logging, so the task of a disposed
                // worker ends cancelled rather than with a result.
                if (cancellationToken.IsCancellationRequested)
                {
                    this.log.With(nameof(UpdateWorker), "Working")
                        .Write("Cancelled on dispose.");
                    cancellationToken.ThrowIfCancellationRequested();
                }

                return result;
            }
            finally
            {
                // The progress watcher and the proxy watcher unsubscribe from the watchdog before
                // it is stopped and disposed.
                progressWatcher?.Dispose();
                proxyWatcher.Dispose();
                waitHandleResult.Dispose();
                watchdog.Stop();
                watchdog.Dispose();
            }
        }

        /// <summary>
        /// Maps the action's outcome to (status, job id). With allowReboot, a 803 error boots into
        /// the other mode, waits, and retries once with rebooting disabled, so a second 803 ends as
        /// Failure.
        /// </summary>
        private async Task<Tuple<EUpdateStatus, int>> InvokeProxyActionWithReboot(bool recover, ProxyWatcher proxyWatcher, bool allowReboot)
        {
            try
            {
                // Faults arrive as the base exception set by DoInvokeProxyAction, so a ProxyError
                // is caught directly rather than wrapped.
                var proxyDetails = await this.DoInvokeProxyAction(recover, proxyWatcher);
                // false means no proxy appeared before the watchdog or cancellation ended the
                // wait, hence Timeout.
                if (!proxyDetails.Item1)
                {
                    this.log.With(nameof(UpdateWorker), nameof(this.InvokeProxyActionWithReboot)).Write("Failed to obtain proxy");
                    return new Tuple<EUpdateStatus, int>(EUpdateStatus.Timeout, kNoJobId);
                }
                else
                {
                    return new Tuple<EUpdateStatus, int>(EUpdateStatus.Success, proxyDetails.Item2);
                }
            }
            catch (ProxyError proxyError)
            {
                if (allowReboot && proxyError.Code == kProxyErrorCodeRequiresBootIntoAlternate)
                {
                    // Used only for logging: a device in main boots into fallback, otherwise into
                    // main.
                    string bootMode = this.device.IsInMain ? "Fallback" : "Main";
                    this.log.With(nameof(UpdateWorker), nameof(this.InvokeProxyActionWithReboot))
                        .Write("Attempting to boot into " + bootMode + " ...");

                    if (await this.device.BootIntoOtherMode(kDefaultWatchdogTimeout))
                    {
                        await this.DelayAfterReboot();
                        // Reuses the same ProxyWatcher, so the retry shares the original run's
                        // watchdog and cancellation.
                        return await this.InvokeProxyActionWithReboot(recover, proxyWatcher, allowReboot: false);
                    }
                    else
                    {
                        this.log.With(nameof(UpdateWorker), nameof(this.InvokeProxyActionWithReboot))
                            .Write("Failed to boot device into " + bootMode + "!");
                        return new Tuple<EUpdateStatus, int>(EUpdateStatus.Failure, kNoJobId);
                    }
                }
                else if (proxyError.Code == kProxyErrorCodeTemporarilyUnavailable)
                {
                    this.log.With(nameof(UpdateWorker), nameof(this.InvokeProxyActionWithReboot))
                        .Write("Action temporarily unavailable");
                    return new Tuple<EUpdateStatus, int>(EUpdateStatus.TemporarilyUnavailable, kNoJobId);
                }
                else
                {
                    this.log.With(nameof(UpdateWorker), nameof(this.InvokeProxyActionWithReboot))
                        .Write("Proxy error caught invoking update task", proxyError);
                    return new Tuple<EUpdateStatus, int>(EUpdateStatus.Failure, kNoJobId);
                }
            }
            catch (Exception e)
            {
                // Any other exception, including a cancelled action task, ends as Failure.
                this.log.With(nameof(UpdateWorker), nameof(this.InvokeProxyActionWithReboot))
                    .Write("Exception caught invoking update task.", e);
                return new Tuple<EUpdateStatus, int>(EUpdateStatus.Failure, kNoJobId);
            }
        }

        /// <summary>
        /// Bridges the continuation-based proxy API into one task: (false, -1) when no proxy
        /// arrives, (true, job id) for V2, (true, -1) for V1; faults and cancellation of the action
        /// task are passed through.
        /// </summary>
        private Task<Tuple<bool, int>> DoInvokeProxyAction(bool recover, ProxyWatcher proxyWatcher)
        {
            var tcs = new TaskCompletionSource<Tuple<bool, int>>();

            proxyWatcher.WaitForProxy().ContinueWith(t =>
            {
                // WaitForProxy returns null instead of throwing on cancellation, so null is the
                // no-proxy signal.
                IProxyUpdate proxy = t.Result;
                if (proxy == null)
                {
                    tcs.SetResult(new Tuple<bool, int>(item1: false, kNoJobId));
                }
                else if (proxy.SupportsV2)
                {
                    Task<uint> updateTask = null;
                    if (recover)
                    {
                        updateTask = proxy.Recover2();
                    }
                    else
                    {
                        updateTask = proxy.Apply2();
                    }

                    updateTask.ContinueWith(wt =>
                    {
                        if (wt.IsFaulted)
                        {
                            tcs.SetException(wt.Exception.GetBaseException());
                            return;
                        }
                        else if (wt.IsCanceled)
                        {
                            tcs.SetCanceled();
                            return;
                        }
                       
                        // The unsigned job id is cast to int so UpdateProgressWatcher can match it
                        // against JobStatusDetails.Id.
                        tcs.SetResult(new Tuple<bool, int>(true, (int)wt.Result));
                    });
                }
                else
                {
                    Task updateTask = null;
                    if (recover)
                    {
                        updateTask = proxy.Recover();
                    }
                    else
                    {
                        updateTask = proxy.Apply();
                    }

                    updateTask.ContinueWith(wt =>
                    {
                        if (wt.IsFaulted)
                        {
                            tcs.SetException(wt.Exception.GetBaseException());
                            return;
                        }
                        else if (wt.IsCanceled)
                        {
                            tcs.SetCanceled();
                            return;
                        }
                        // V1 actions carry no job id, so progress follows the executor and
                        // software statuses.
                        tcs.SetResult(new Tuple<bool, int>(true, kNoJobId));
                    });
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Pause before retrying after a successful reboot; virtual, so a subclass can shorten or
        /// replace it.
        /// </summary>
        protected virtual async Task DelayAfterReboot()
        {
            await Task.Delay(5000);
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once, and only on the managed path. Cancelling first releases a Start blocked on
        /// its result and any proxy wait linked to the token; then the owned proxy update watcher
        /// is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this.lockObj)
            {
                if (disposing && !this.disposed)
                {
                    this.cancellationTokenSource.Cancel();

                    this.cancellationTokenSource.Dispose();

                    this.proxyUpdateWatcher.Dispose();

                    this.disposed = true;
                }
            }
        }

        /// <summary>
        /// Per-run adapter that ends the proxy wait when the watchdog elapses, when the run is
        /// disposed, or when the worker is disposed.
        /// </summary>
        private class ProxyWatcher : IDisposable
        {
            private readonly CancellationTokenSource cancellationTokenSource;
            private readonly IProxyUpdateWatcher proxyUpdateWatcher;
            private readonly IWatchdog watchdog;
            /// <summary>
            /// Linked token, cancelled by this watcher's own source or by the worker's token.
            /// </summary>
            private readonly CancellationToken awaitToken;

            public ProxyWatcher(IWatchdog watchdog, IProxyUpdateWatcher proxyUpdateWatcher, CancellationToken cancellationToken)
            {
                this.watchdog = watchdog;
                this.proxyUpdateWatcher = proxyUpdateWatcher;
                this.cancellationTokenSource = new CancellationTokenSource();
                this.watchdog.Elapsed += this.ProxyTimedOut;
                this.awaitToken = CancellationTokenSource.CreateLinkedTokenSource(this.cancellationTokenSource.Token, cancellationToken).Token;
            }

            /// <summary>
            /// A watchdog expiry while waiting for a proxy makes WaitForProxy return null, which
            /// Start reports as Timeout.
            /// </summary>
            private void ProxyTimedOut(object sender, EventArgs args)
            {
                this.cancellationTokenSource.Cancel();
            }

            public async Task<IProxyUpdate> WaitForProxy()
            {
                return await this.proxyUpdateWatcher.WaitForProxy(this.awaitToken);
            }

            /// <summary>
            /// Cancels its own source so a still pending proxy wait returns null, then detaches
            /// from the watchdog.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    this.cancellationTokenSource.Cancel();
                    this.cancellationTokenSource.Dispose();
                    this.watchdog.Elapsed -= this.ProxyTimedOut;
                }
            }

            public void Dispose()
            {
                this.Dispose(disposing: true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
