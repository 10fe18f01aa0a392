/*
 * Turns an update service proxy's software and executor status into three watchable values:
 * whether the executor is updating, the check status, and update information. UpdateProxy swaps
 * subscriptions. It releases the watchers on the previous proxy and, for a non-null new one,
 * creates watchers whose callbacks recompute the values. When the status is update available, the
 * information is built from the first listed update's version and date plus one summary per device
 * from the extra updates. Other statuses get placeholder information. Dispose stops further
 * publishing through the dispose handler and releases the subscriptions and the check-status and
 * information watchables.
 */
using System;
using System.Linq;
using teldaBex.DeviceUpdates.Model;
using meldaTo;
using lorbeTor.Topology.Updates;
using CyreTro.Os.App;

namespace teldaBex.DeviceUpdates
{
    /// <summary>
    /// Mirrors ESoftwareStatus one to one. GetUpdateStatus maps any unrecognised value to Unknown.
    /// </summary>
    public enum EUpdateCheckStatus
    {
        Unknown,
        Checking,
        CheckingFailed,
        UpdateAvailable,
        NoUpdates
    }

    public interface IUpdateInformationWatcher : IDisposable
    {
        IWatchable<bool> ExecutorRunning { get; }
        IWatchable<EUpdateCheckStatus> UpdateCheckStatus { get; }
        IWatchable<IUpdateInformation> UpdateInformation { get; }
        void UpdateProxy(IProxyUpdate proxyUpdate);
    }

    internal class UpdateInformationWatcher : IUpdateInformationWatcher
    {
        private readonly ILog log;
        private readonly IWatchableThread thread;
        private readonly DisposeHandler disposeHandler;
        private readonly Watchable<bool> watchableExecutorRunning;
        private readonly Watchable<EUpdateCheckStatus> watchableUpdateCheckStatus;
        private readonly Watchable<IUpdateInformation> watchableUpdateInformation;
        
        /// <summary>
        /// Lets a repeated Dispose call return early.
        /// </summary>
        private bool disposed;
        
        /// <summary>
        /// The proxy currently subscribed to. It is compared by reference so that re-supplying the
        /// same instance changes nothing.
        /// </summary>
        private IProxyUpdate proxyUpdate;
        private IDisposable updateStatusWatcher;
        private IDisposable executorStatusWatcher;


        public UpdateInformationWatcher(IWatchableThread thread, ILog log)
        {
            this.log = log;
            this.thread = thread;
            
            this.disposeHandler = new DisposeHandler();
            watchableExecutorRunning = new Watchable<bool>(thread, "ExecutorRunning", false);
            this.watchableUpdateCheckStatus = new Watchable<EUpdateCheckStatus>(thread, "UpdateStatus", EUpdateCheckStatus.Unknown);
            this.watchableUpdateInformation = new Watchable<IUpdateInformation>(thread, "UpdateInformation", Model.UpdateInformation.PlaceholderInformation);
        }

        public IWatchable<bool> ExecutorRunning => watchableExecutorRunning;

        public IWatchable<EUpdateCheckStatus> UpdateCheckStatus => watchableUpdateCheckStatus;

        public IWatchable<IUpdateInformation> UpdateInformation => watchableUpdateInformation;
        
        public void UpdateProxy(IProxyUpdate proxyUpdate)
        {
            // This also returns early when null is passed while no proxy is set.
            if (ReferenceEquals(proxyUpdate, this.proxyUpdate))
            {
                // Nothing to do...
                return;
            }

            // The watchers on the previous proxy are released before any new ones are created.
            // Passing null leaves no subscription, and the watchables keep their last values.
            updateStatusWatcher?.Dispose();
            updateStatusWatcher = null;
            
            executorStatusWatcher?.Dispose();
            executorStatusWatcher = null;

            this.proxyUpdate = proxyUpdate;

            if (this.proxyUpdate != null)
            {
                SubscribeToService(proxyUpdate);
            }
        }

        private void SubscribeToService(IProxyUpdate proxyUpdate)
        {
            Do.Assert(proxyUpdate != null, "Attempting to subscribe to a null proxy...");

            // The returned handles are kept so UpdateProxy and Dispose can release them.
            updateStatusWatcher = proxyUpdate.SoftwareStatus.CreateWatcher(CalculateNewUpdateStatus);
            executorStatusWatcher = proxyUpdate.ExecutorStatus.CreateWatcher(CalculateExecutorRunning);
        }

        private void CalculateNewUpdateStatus(ISoftwareStatus newStatus)
        {
            var newUpdateStatus = GetUpdateStatus(newStatus.Status);
            
            // Every status other than UpdateAvailable publishes this placeholder.
            IUpdateInformation newUpdateInformation = Model.UpdateInformation.PlaceholderInformation;
            if (newUpdateStatus == EUpdateCheckStatus.UpdateAvailable)
            {
                var latestVersion = string.Empty;
                var latestDate = DateTime.Now;
                // With a null or empty Updates list, the version stays empty and the date is the
                // current time.
                if (newStatus.UpdateInfo.Updates?.Any() ?? false)
                {
                    var latestUpdate = newStatus.UpdateInfo.Updates.First();

                    latestVersion = latestUpdate.Version;
                    latestDate = DateTime.Now;
                    // The first update's date string replaces the current time when it parses.
                    DateTime.TryParse(latestUpdate.Date, out latestDate);
                }


                // Entries without a device ID are dropped, and the rest are grouped so each device
                // gets one summary. Example: a device with versions "1.2" (type A) and "1.10"
                // (type B) compares as Version objects, so it picks 1.10 and yields "1.10: A,B".
                // The fixed prefix is stripped from the key.
                var extraUpdates = newStatus.UpdateInfo.ExaktUpdates?
                .Where(x => string.IsNullOrEmpty(x.DeviceId) == false)
                .GroupBy(x => x.DeviceId)
                .Select(grp =>
                {

                    string version;
                    try
                    {
                        // The Version constructor throws on a string it cannot parse. The catch
                        // then falls back to the group's first raw version string.
                        version = grp.Select(x => new Version(x.Version)).OrderByDescending(x => x).First().ToString();
                    }
                    catch
                    {
                        this.log.With(nameof(UpdateInformationWatcher), nameof(CalculateNewUpdateStatus)).Write("Failed to parse version");
                        version = grp.First().Version;
                    }
                    var updateTypes = string.Join(",", grp.Select(x => x.UpdateType));
                    var description = $"{version}: {updateTypes}";
                    return new ExaktUpdate {
                        DeviceId = grp.Key.Replace("peldevio.co.uk/", ""),
                        Description = description
                    };

                });

                
                // ToArray runs the deferred query, so version parsing and its logging happen here.
                // A null ExaktUpdates list yields an empty sequence.
                var extraUpdatesArray = extraUpdates?.ToArray() ?? Enumerable.Empty<ExaktUpdate>();
                newUpdateInformation = new UpdateInformation(latestVersion, latestDate, extraUpdatesArray);
            }
            else
            {
                this.log.With(nameof(UpdateInformationWatcher), nameof(CalculateNewUpdateStatus)).Write(
                    $"Device reported update was available, but no update information was found on the object");
            }

            // Once the handler is disposed, both updates are skipped, so a late status callback
            // does not touch disposed watchables.
            disposeHandler.WhenNotDisposed(() =>
            {
                watchableUpdateCheckStatus.Update(newUpdateStatus);
                watchableUpdateInformation.Update(newUpdateInformation);
            });
        }

        private EUpdateCheckStatus GetUpdateStatus(ESoftwareStatus softwareStatus)
        {
            switch (softwareStatus)
            {
            case ESoftwareStatus.Unknown:
                return EUpdateCheckStatus.Unknown;
            case ESoftwareStatus.Checking:
                return EUpdateCheckStatus.Checking;
            case ESoftwareStatus.Check_Failed:
                return EUpdateCheckStatus.CheckingFailed;
            case ESoftwareStatus.Updates_Available:
                return EUpdateCheckStatus.UpdateAvailable;
            case ESoftwareStatus.No_Updates:
                return EUpdateCheckStatus.NoUpdates;
            default:
                return EUpdateCheckStatus.Unknown;
            }
        }

        private void CalculateExecutorRunning(IExecutorStatus executorStatus)
        {
            // A null status counts as not running. Only EExecutorStatus.Updating reports true.
            var running = executorStatus != null && executorStatus.Status == EExecutorStatus.Updating;
            watchableExecutorRunning.Update(running);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            if (disposed) return;
            disposed = true;
            
            // The handler is disposed first so any later CalculateNewUpdateStatus call skips
            // publishing before the watchables below are disposed.
            disposeHandler.Dispose();
            
            updateStatusWatcher?.Dispose();
            executorStatusWatcher?.Dispose();

            watchableUpdateCheckStatus.Dispose();
            watchableUpdateInformation.Dispose();
        }
    }
}
