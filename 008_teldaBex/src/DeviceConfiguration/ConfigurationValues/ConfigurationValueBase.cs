/*
 * Serves as the base for one device setting, leaving parsing, validation, change detection and a
 * proxy hook to subclasses. UpdateProxy stores the proxy and starts a read. Reads and writes go
 * through the proxy asynchronously, and their continuations run on the default scheduler. A
 * successful read or write sets the cached value on that thread and posts the watchable update to
 * the watchable thread. Dispose cancels continuations that have not started and stops posted
 * updates from reaching the watchables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    /// <summary>
    /// One device setting read and written through the ConfigApp proxy under its key. The cached value is
    /// set at once; watchers see it on the watchable thread while not disposed.
    /// </summary>
    internal abstract class ConfigurationValueBase<T> : IConfigurationValueInternal<T>, IDisposable
    {
        protected readonly IWatchableThread thread;
        protected readonly ILog log;
        protected readonly DisposeHandler disposeHandler;
        /// <summary>
        /// When cancelled in Dispose, continuations that have not yet run end as cancelled tasks
        /// instead of returning a bool.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly Watchable<T> watchableCurrentValue;
        private readonly Watchable<bool> watchableRequiresReboot;
        /// <summary>
        /// May be null. Each method copies it to a local first, so a concurrent UpdateProxy cannot
        /// change it between the null check and the call.
        /// </summary>
        private IProxyConfigApp proxy;
        /// <summary>
        /// The cache that CommitChange compares against. It is written on continuation threads, not
        /// on the watchable thread.
        /// </summary>
        private T currentValue;

        protected ConfigurationValueBase(string id, IWatchableThread thread, ILog log, T defaultValue)
        {
            SettingKey = id;
            this.thread = thread;
            this.log = log;
            this.currentValue = defaultValue;
            this.disposeHandler = new DisposeHandler();
            this.cancellationTokenSource = new CancellationTokenSource();
            // Watchers see the default value until the first successful read or write.
            this.watchableCurrentValue = new Watchable<T>(thread, "CurrentValue", defaultValue);
            this.watchableRequiresReboot = new Watchable<bool>(thread, "RequiresReboot", false);
        }

        public string SettingKey { get; }
        public IWatchable<T> CurrentValue => watchableCurrentValue;
        public IWatchable<bool> RequiresReboot => watchableRequiresReboot;
        protected CancellationToken CancellationToken => cancellationTokenSource.Token;

        protected abstract void OnProxyUpdated(IProxyConfigApp newProxy);
        protected abstract bool Validate(T newValue);
        protected abstract T ParseValue(string value);
        protected abstract bool DiffValues(T currentValue, T newValue);

        /// <summary>
        /// A null proxy detaches the value; it keeps its last value until a new proxy is read.
        /// </summary>
        public void UpdateProxy(IProxyConfigApp newProxy)
        {
            this.proxy = newProxy;
            // The subclass hook also runs for a null proxy, and it runs before the refresh.
            OnProxyUpdated(newProxy);
            if (newProxy != null)
            {
                // The returned task is not awaited, so a failed read shows up only in the log.
                RefreshCurrentValue();
            }
        }

        /// <summary>
        /// False without a proxy, when the key is missing, or when the read fails.
        /// </summary>
        public Task<bool> RefreshCurrentValue()
        {
            var proxy = this.proxy;
            if (proxy == null)
            {
                return Task.FromResult(false);
            }

            // The proxy's result pairs a found flag (Item1) with the stored text (Item2), and the
            // text is parsed with ParseValue.
            return proxy.TryGetValue(SettingKey).ContinueWith(t =>
            {
                if (t.IsFaulted || !t.Result.Item1)
                {
                    log.With("ConfigurationValueBase", "RefreshCurrentValue~" + SettingKey).Write("Failed to read value: " + (t.IsFaulted ? t.Exception.GetBaseException().Message : "no such key"));
                    return false;
                }

                // An exception from ParseValue faults the returned task instead of producing
                // false.
                UpdateCurrentValue(ParseValue(t.Result.Item2));
                return true;
            }, CancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Writes a valid, changed value to the device; false without a proxy, for an invalid or unchanged
        /// value, or when the device refuses it.
        /// </summary>
        public Task<bool> CommitChange(T newValue)
        {
            var proxy = this.proxy;
            // DiffValues returns true when the value differs. For example, with 1 cached,
            // committing 1 returns false and no write is made.
            if (proxy == null || !Validate(newValue) || !DiffValues(this.currentValue, newValue))
            {
                return Task.FromResult(false);
            }

            // The value is sent as its ToString text; for example, the int 1 is sent as "1".
            return proxy.SetValue(SettingKey, newValue.ToString()).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    log.With("ConfigurationValueBase", "CommitChange~" + SettingKey).Write("Failed to set value", t.Exception.GetBaseException());
                    return false;
                }

                // The cache changes only after the device has accepted the write.
                UpdateCurrentValue(newValue);
                return true;
            }, CancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        protected Task<IEnumerable<IConfigAppKey>> GetKeys()
        {
            var proxy = this.proxy;
            // With no proxy, the result is an empty key list rather than a failure.
            return proxy != null ? proxy.GetKeys() : Task.FromResult(Enumerable.Empty<IConfigAppKey>());
        }

        protected void UpdateRequiresReboot(bool requiresReboot)
        {
            thread.ScheduleWhenNotDisposed(disposeHandler, () => watchableRequiresReboot.Update(requiresReboot));
        }

        private void UpdateCurrentValue(T newValue)
        {
            // The cache is set at once on the calling thread, while watchers see the change later
            // on the watchable thread, and only if the object has not been disposed.
            this.currentValue = newValue;
            thread.ScheduleWhenNotDisposed(disposeHandler, () => watchableCurrentValue.Update(newValue));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling first keeps pending continuations from starting. The dispose handler
                // then drops queued updates before the watchables themselves are disposed.
                cancellationTokenSource.Cancel();
                disposeHandler.Dispose();
                watchableCurrentValue.Dispose();
                watchableRequiresReboot.Dispose();
            }
        }
    }
}
