/*
 * Tracks the current proxy of a device and mirrors its executor, software and, for V2 proxies, job
 * status into fields guarded by one lock. UpdateProxy swaps the proxy: it drops the old status
 * watchers, sets the version to 0 (none), 1 or 2, subscribes new watchers and opens or closes a
 * gate that WaitForProxy blocks on. Each status change and each swap raises EventChanged outside
 * the lock, so handlers can read the properties back without holding it. Dispose cancels pending
 * waits, which then return null.
 */
namespace teldaBex.DeviceUpdates.Components
{
    using lorbeTor.Topology.Updates;
    using CyreTro.Os.App;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    internal class ProxyUpdateWatcher : IProxyUpdateWatcher, IDisposable
    {
        /// <summary>
        /// Guards the proxy, the version, the cached statuses and the watcher handles; the property
        /// getters and the watcher callbacks take it too.
        /// </summary>
        private readonly object lockObj;
        private readonly IInternalUpdatableDevice device;
        /// <summary>
        /// Set while a proxy is present and reset when it is cleared; WaitForProxy blocks on it.
        /// </summary>
        private readonly ManualResetEventSlim waitForProxy;
        /// <summary>
        /// Cancelled on Dispose so any WaitForProxy still blocked wakes and returns null.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        private bool disposed;
        /// <summary>
        /// 0 with no proxy, 2 if the proxy supports V2, otherwise 1.
        /// </summary>
        private int proxyVersion;
        private IJobStatus jobStatus;
        private IProxyUpdate proxyUpdate;
        private IExecutorStatus executorStatus;
        private ISoftwareStatus softwareStatus;
        private IDisposable jobStatusWatcher;
        private IDisposable executorStatusWatcher;
        private IDisposable softwareStatusWatcher;

        public ProxyUpdateWatcher(IInternalUpdatableDevice device)
        {
            this.device = device;
            this.proxyVersion = 0;
            this.lockObj = new object();
            this.waitForProxy = new ManualResetEventSlim(false);
            this.cancellationTokenSource = new CancellationTokenSource();

            // Starts with no proxy: version 0, statuses null and the gate closed, so WaitForProxy
            // blocks until a real proxy is set.
            this.UpdateProxy(null);
        }

        public int ProxyVersion
        {
            get
            {
                lock (this.lockObj)
                {
                    return this.proxyVersion;
                }
            }
        }

        public IExecutorStatus ExecutorStatus
        {
            get
            {
                lock (this.lockObj)
                {
                    return this.executorStatus;
                }
            }
        }

        public ISoftwareStatus SoftwareStatus
        {
            get
            {
                lock (this.lockObj)
                {
                    return this.softwareStatus;
                }
            }
        }

        public IJobStatus JobStatus
        {
            get
            {
                lock (this.lockObj)
                {
                    return this.jobStatus;
                }
            }
        }

        public event EventHandler<EventArgs> EventChanged;
        
        /// <summary>
        /// Resolves to the current proxy once one is present, or to null if the caller's token or
        /// this watcher's disposal ends the wait.
        /// </summary>
        public async Task<IProxyUpdate> WaitForProxy(CancellationToken token)
        {
            // Task.Run moves the blocking Wait off the caller's thread.
            return await Task.Run(async () =>
            {
                try
                {
                    // Linking lets either the caller's token or Dispose end the wait.
                    using (var linked = CancellationTokenSource.CreateLinkedTokenSource(token, this.cancellationTokenSource.Token))
                    {
                        this.waitForProxy.Wait(linked.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
                catch (ObjectDisposedException)
                {
                    return null;
                }

                lock (this.lockObj)
                {
                    // The gate can open just as the caller cancels; the token is checked again
                    // under the lock so a cancelled caller gets null.
                    if (token.IsCancellationRequested)
                    {
                        return null;
                    }
                    else if (this.proxyUpdate != null)
                    {
                        return this.proxyUpdate;
                    }
                }

                // Reached when UpdateProxy(null) cleared the proxy between the wake-up and the
                // lock; waits again on the now reset gate.
                return await this.WaitForProxy(token);
            });
        }

        /// <summary>
        /// Replaces the tracked proxy, or clears it on null. The old watchers are disposed before
        /// new ones are created, so at most one set of handles is held at a time.
        /// </summary>
        public void UpdateProxy(IProxyUpdate proxyUpdate)
        {
            lock (this.lockObj)
            {
                this.DisposeExistingProxyWatchers();

                this.proxyUpdate = proxyUpdate;

                if (this.proxyUpdate == null)
                {
                    this.proxyVersion = 0;
                }
                else
                {
                    this.proxyVersion = this.proxyUpdate.SupportsV2 ? 2 : 1;
                }

                // The job watcher is created only for V2 proxies; with a V1 proxy JobStatus keeps
                // whatever value it held before.
                if (this.proxyUpdate != null)
                {
                    this.executorStatusWatcher = this.proxyUpdate.ExecutorStatus.CreateWatcher(
                        (exState) =>
                        {
                            // Each callback writes under the lock but raises EventChanged after
                            // leaving it, so subscribers that read the properties take the lock
                            // afresh.
                            lock (this.lockObj)
                            {
                                this.executorStatus = exState;
                            }
                            this.EventChanged?.Invoke(this, EventArgs.Empty);
                        }
                    );

                    this.softwareStatusWatcher = this.proxyUpdate.SoftwareStatus.CreateWatcher(
                        (ssState) =>
                        {
                            lock (this.lockObj)
                            {
                                this.softwareStatus = ssState;
                            }
                            this.EventChanged?.Invoke(this, EventArgs.Empty);
                        }
                    );

                    if (this.proxyUpdate.SupportsV2)
                    {
                        this.jobStatusWatcher = this.proxyUpdate.JobStatus.CreateWatcher(
                            (jState) =>
                            {
                                lock (this.lockObj)
                                {
                                    this.jobStatus = jState;
                                }
                                this.EventChanged?.Invoke(this, EventArgs.Empty);
                            }
                        );
                    }
                }
                else
                {
                    // Statuses are cleared only when the proxy is removed; with a new proxy they
                    // are replaced as its watchers report.
                    this.jobStatus = null;
                    this.executorStatus = null;
                    this.softwareStatus = null;
                }

                if (this.proxyUpdate != null)
                {
                    // Set after the new watchers exist, so a waiter released here finds the proxy
                    // and its subscriptions in place.
                    this.waitForProxy.Set();
                }
                else
                {
                    this.waitForProxy.Reset();
                }
            }

            // Raised on every swap, clears included, so listeners re-evaluate against the new
            // version.
            this.EventChanged?.Invoke(this, EventArgs.Empty);
        }

        private void DisposeExistingProxyWatchers()
        {
            this.executorStatusWatcher?.Dispose();
            this.executorStatusWatcher = null;

            this.softwareStatusWatcher?.Dispose();
            this.softwareStatusWatcher = null;

            this.jobStatusWatcher?.Dispose();
            this.jobStatusWatcher = null;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once, guarded by the disposed flag under the lock. Only the managed path cancels
        /// the token source; the watchers and the gate are released either way.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this.lockObj)
            {
                if (!this.disposed)
                {
                    if (disposing)
                    {
                        // Cancelling first releases blocked WaitForProxy calls; they return null
                        // whether they then see the cancellation or the disposed gate.
                        this.cancellationTokenSource.Cancel();
                        this.cancellationTokenSource.Dispose();
                    }

                    this.DisposeExistingProxyWatchers();

                    this.waitForProxy.Dispose();

                    this.disposed = true;
                }
            }
        }
    }
}
