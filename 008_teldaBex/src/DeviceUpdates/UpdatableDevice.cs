/*
 * Wraps a device so callers can run firmware updates, switch it between main and fallback modes
 * and watch whether updating is allowed. Each device change flows through OnDeviceUpdated, which
 * resets the two mode wait handles, recomputes the capability flag, swaps the proxies and then
 * re-queries admin mode asynchronously. UpdateDevice creates at most one UpdateWorker at a time
 * under LockObject and clears it when its task finishes. The watchable values are written on
 * Thread, so work that finishes elsewhere schedules its writes there.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using teldaBex.Common;
using teldaBex.DeviceUpdates.Components;
using teldaBex.DeviceUpdates.Model;
using meldaTo;
using CyreTro.Os;
using CyreTro.Os.App;
using lorbeTor.Topology.Updates;

namespace teldaBex.DeviceUpdates
{
    internal class UpdatableDevice : ProductBase, IInternalUpdatableDevice
    {
        /// <summary>
        /// Set while the latest device reports main mode and reset on every device change;
        /// BootIntoOtherMode waits on it after requesting a boot to main.
        /// </summary>
        private readonly ManualResetEventSlim inMainWaitHandle;
        /// <summary>
        /// Set while the latest device reports fallback mode and reset on every device change;
        /// BootIntoOtherMode waits on it after requesting a boot to fallback.
        /// </summary>
        private readonly ManualResetEventSlim inFallbackWaitHandle;
        private readonly UpdateInformationWatcher updateWatcher;

        private readonly Watchable<bool> watchableSupportsUpdating;
        private readonly Watchable<string> watchableUpdateJobMessage;

        /// <summary>
        /// Raw capability from the last device: it is true when the device is present with both
        /// ProxyVolkano and ProxyUpdate. It is combined with adminModeEnabled before publishing.
        /// </summary>
        private bool supportsUpdating;
        /// <summary>
        /// Holds the last admin mode query result. A task continuation writes it, and
        /// SetSupportsUpdating reads it on Thread.
        /// </summary>
        private bool adminModeEnabled;
        /// <summary>
        /// Non-null only while an update runs. It is assigned and cleared under LockObject so that
        /// a second UpdateDevice call can detect the running one.
        /// </summary>
        private UpdateWorker updateWorker;
        private IProxyConfigApp proxyConfigApp;

        public UpdatableDevice(IVolkanoDevice device, IWatchableThread thread, ILog log)
            : base(log, thread)
        {
            inMainWaitHandle = new ManualResetEventSlim(false);
            inFallbackWaitHandle = new ManualResetEventSlim(false);

            updateWatcher = new UpdateInformationWatcher(thread, log);

            supportsUpdating = false;
            adminModeEnabled = false;

            watchableSupportsUpdating = new Watchable<bool>(Thread,
                                                            nameof(SupportsUpdating),
                                                            false);
            watchableUpdateJobMessage = new Watchable<string>(Thread, nameof(UpdateJobMessage), string.Empty);

            UpdateUnderlyingDevice(device);
        }

        public bool IsInMain { get; private set; }
        public bool IsInFallback { get; private set; }
        public IWatchable<bool> SupportsUpdating { get { return watchableSupportsUpdating; } }
        public IWatchable<bool> ExecutorRunning { get { return updateWatcher.ExecutorRunning; } }
        public IWatchable<string> UpdateJobMessage { get { return watchableUpdateJobMessage; } }

        public IWatchable<EUpdateCheckStatus> UpdateCheckStatus { get { return updateWatcher.UpdateCheckStatus; } }
        public IWatchable<IUpdateInformation> UpdateInformation { get { return updateWatcher.UpdateInformation; } }

        public Task<EUpdateStatus> UpdateDevice(EDeviceUpdateType updateType)
        {
            var retTcs = new TaskCompletionSource<EUpdateStatus>();

            // The action passed is empty and only the returned flag matters: false means the
            // object is disposed, and the caller gets a canceled task without any work starting.
            bool proceed = DisposeHandler.WhenNotDisposed(() => { });

            if (!proceed)
            {
                retTcs.SetCanceled();
                return retTcs.Task;
            }

            lock (LockObject)
            {
                // A running update is reported as a faulted task rather than a thrown exception,
                // and the existing worker is left untouched.
                if (updateWorker != null)
                {
                    retTcs.SetException(new Exception("Update is already in progress."));
                    return retTcs.Task;
                }

                // The message callback hops onto Thread before writing the watchable, matching how
                // the other watchables here are written. The watchdog factory builds each Watchdog
                // with UpdateWorker.kDefaultWatchdogTimeout.
                updateWorker = new UpdateWorker(this,
                                                () => new Watchdog(UpdateWorker.kDefaultWatchdogTimeout),
                                                msg =>
                                                {
                                                    Thread.Schedule(() => watchableUpdateJobMessage.Update(msg));
                                                },
                                                Log);
                // The worker starts with the current ProxyUpdate; later device changes reach it
                // through UpdateProxies.
                updateWorker.UpdateProxy(ProxyUpdate);

                Func<Task<EUpdateStatus>> updateAction = null;

                switch (updateType)
                {
                    case EDeviceUpdateType.StandardUpdate:
                        updateAction = updateWorker.Update;
                        break;
                    case EDeviceUpdateType.Recover:
                        updateAction = updateWorker.Recover;
                        break;
                }

                // Any EDeviceUpdateType other than StandardUpdate or Recover leaves updateAction
                // null and throws synchronously from this call instead of returning a task.
                if (updateAction == null)
                {
                    throw new ArgumentException("Unknown update type requested");
                }

                // The continuation disposes and clears the worker under LockObject so the next
                // UpdateDevice call can start. A canceled update maps to EUpdateStatus.Timeout. A
                // faulted one rethrows through t.Result, wrapped in an AggregateException, which
                // faults the returned task.
                return Task.Run(updateAction, CancellationToken).ContinueWith(t =>
                {
                    lock (LockObject)
                    {
                        updateWorker.Dispose();
                        updateWorker = null;
                    }

                    return t.IsCanceled ? EUpdateStatus.Timeout : t.Result;
                }, CancellationToken);
            }
        }

        public IProxyUpdate ProxyUpdate { get; private set; }
        private IProxyVolkano ProxyVolkano { get; set; }

        public Task<bool> BootIntoOtherMode(TimeSpan waitTimeout)
        {
            // Runs on the thread pool because the wait below can block for up to waitTimeout.
            return Task.Run(() =>
            {
                Func<bool> waitAction = null;
                // The boot request and the choice of handle happen under LockObject. The wait
                // itself runs after the lock is released, so the lock is not held for the whole
                // timeout.
                lock (LockObject)
                {
                    if (DevicePresent)
                    {
                        // Any state other than main, including fallback or a device reporting
                        // neither mode, is sent a boot-to-main request.
                        if (IsInMain)
                        {
                            ProxyVolkano.BootToFallback();
                            // The wait returns true once a later device change reports fallback
                            // and sets this handle, or false if waitTimeout passes first.
                            waitAction = () => inFallbackWaitHandle.Wait(waitTimeout);
                        }
                        else
                        {
                            ProxyVolkano.BootToMain();
                            waitAction = () => inMainWaitHandle.Wait(waitTimeout);
                        }
                    }
                }

                if (waitAction != null)
                {
                    return waitAction();
                }
                else
                {
                    // Reached only when DevicePresent is false, in which case no boot request was
                    // sent.
                    Log.With(nameof(UpdatableDevice), nameof(BootIntoOtherMode)).Write("Action ignored as device is null.");
                    return false;
                }
            });
        }

        /// <summary>
        /// Order matters here. UpdateAdminMode reads proxyConfigApp, which UpdateProxies sets just
        /// before it. UpdateSupportsUpdating publishes at once using the previous admin mode value,
        /// and UpdateAdminMode republishes when its query completes.
        /// </summary>
        protected override void OnDeviceUpdated(IVolkanoDevice newDevice)
        {
            UpdateWaitHandles(newDevice);
            UpdateSupportsUpdating(newDevice);
            UpdateProxies(newDevice);
            UpdateAdminMode();
        }

        private void UpdateSupportsUpdating(IVolkanoDevice device)
        {
            bool deviceNonNull = device != null;
            // For example, a device with ProxyVolkano but no ProxyUpdate gives false, and a null
            // device gives false without its properties being read.
            supportsUpdating = deviceNonNull && device.ProxyVolkano != null && device.ProxyUpdate != null;
            // SetSupportsUpdating asserts Thread, so this device-change path has to run on Thread.
            SetSupportsUpdating();
        }

        private void UpdateWaitHandles(IVolkanoDevice device)
        {
            // Both handles are reset first so a waiter only wakes for a device that reports the
            // target mode. A device that is neither main nor fallback leaves both handles reset
            // and keeps the previous IsInMain and IsInFallback values.
            inMainWaitHandle.Reset();
            inFallbackWaitHandle.Reset();

            if (device != null)
            {
                if (device.IsMain)
                {
                    IsInMain = true;
                    IsInFallback = false;
                    inMainWaitHandle.Set();
                }
                else if (device.IsFallback)
                {
                    IsInMain = false;
                    IsInFallback = true;
                    inFallbackWaitHandle.Set();
                }
            }
            else
            {
                IsInMain = false;
                IsInFallback = false;
            }
        }

        private void UpdateProxies(IVolkanoDevice device)
        {
            // A null device clears all three proxies.
            ProxyUpdate = device?.ProxyUpdate;
            ProxyVolkano = device?.ProxyVolkano;
            proxyConfigApp = device?.ProxyConfigApp;

            // The watcher and any running worker follow the new ProxyUpdate, including null.
            updateWatcher.UpdateProxy(device?.ProxyUpdate);
            updateWorker?.UpdateProxy(device?.ProxyUpdate);
        }

        private void UpdateAdminMode()
        {
            // Starts from a completed false so that a device without ProxyConfigApp still reaches
            // the publish step below with admin mode off.
            var adminModeTask = Task.FromResult(false);

            if (proxyConfigApp != null)
            {
                // A faulted query is logged and counts as false. Because of NotOnCanceled, a
                // canceled query cancels this continuation too, so the OnlyOnRanToCompletion step
                // below is skipped and adminModeEnabled keeps its previous value.
                adminModeTask = proxyConfigApp.TryGetValue("DeviceAdminMode").ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        Log.With(nameof(UpdatableDevice), nameof(UpdateAdminMode))
                           .Write(
                                $"Failed to query admin mode value on device: {Udn}. Resorting to default: {false}",
                                t.Exception.GetBaseException());

                        return false;
                    }
                    else
                    {
                        // For example, (true, "1") enables admin mode, while (true, "0") or
                        // (false, any text) does not.
                        bool adminMode = t.Result.Item1 && t.Result.Item2 == "1";

                        if (adminMode)
                        {
                            Log.With(nameof(UpdatableDevice), nameof(UpdateAdminMode))
                               .Write($"[ADMIN MODE] Enabled on device: {Udn}.");
                        }

                        return adminMode;
                    }
                }, TaskContinuationOptions.NotOnCanceled);
            }

            adminModeTask.ContinueWith(t =>
            {
                // This write happens on the continuation's thread, while the publish is scheduled
                // onto Thread through ScheduleWhenNotDisposed with DisposeHandler.
                adminModeEnabled = t.Result;

                Thread.ScheduleWhenNotDisposed(DisposeHandler, SetSupportsUpdating);
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        private void SetSupportsUpdating()
        {
            this.Thread.Assert();

            // Admin mode overrides capability: a device with both proxies but admin mode on
            // publishes false.
            bool supportsUpdating = this.supportsUpdating && !this.adminModeEnabled;
            watchableSupportsUpdating.Update(supportsUpdating);
        }

        protected override void Dispose(bool disposing)
        {
            // The Disposed check keeps a repeated Dispose from disposing the watcher, worker and
            // watchables again, while base.Dispose still runs on every call.
            if (disposing && !Disposed)
            {
                updateWatcher?.Dispose();
                updateWorker?.Dispose();
                watchableUpdateJobMessage.Dispose();
                watchableSupportsUpdating.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
