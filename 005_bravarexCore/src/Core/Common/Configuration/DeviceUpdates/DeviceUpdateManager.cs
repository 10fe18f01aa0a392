/*
 * Tracks the updatable devices reported by a device watcher, runs updates on request, and reports
 * each result through the store and the notification manager. The constructor registers this
 * object as an unordered watcher on the watchable thread and starts a one-shot timer that later
 * offers an update prompt. UnorderedAdd and UnorderedRemove keep two MAC-keyed dictionaries in
 * step: the device itself and a status watcher bound to the store. UpdateDevice marks a MAC as
 * busy, dispatches an Updating status, and when the device task ends dispatches the final status
 * and shows a notification. Dispose sets a flag that scheduled callbacks check, then detaches and
 * releases everything.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common.Configuration.DeviceUpdates.Store;
using Core.Common.Notifications;
using teldaBex.Common;
using teldaBex.DeviceUpdates;
using teldaBex.DeviceUpdates.Components;
using meldaTo;
using CyreTro.Os.App;
using Redux;

namespace Core.Common.Configuration.DeviceUpdates;

public class DeviceUpdateManager : IDeviceUpdateManager, IDisposable, IUnorderedWatcher<IUpdatableDevice>
{
    private readonly ILog log;
    private readonly IStore store;
    private readonly IWatchableThread thread;
    /// <summary>
    /// MAC addresses with an update in flight; UpdateDevice adds one and its continuation removes
    /// it whatever the outcome.
    /// </summary>
    private readonly HashSet<string> updatingDevices;

    private readonly IUpdatableDeviceWatcher updatableDeviceWatcher;
    /// <summary>
    /// Both lookups are keyed by MacAddress and hold the same keys, since only UnorderedAdd and
    /// UnorderedRemove change them.
    /// </summary>
    private readonly Dictionary<string, IUpdatableDevice> deviceLookup;
    private readonly Dictionary<string, UpdatableDeviceStatusWatcher> deviceWatcherLookup;

    private readonly ILocalisedTextProvider textProvider;
    private readonly INotificationManager notificationManager;
    private readonly SafeTimer safeTimer;
    private Action? navigateToUpdateView;

    private bool disposed;
    private bool isWatching;

    public DeviceUpdateManager(IUpdatableDeviceWatcher updatableDeviceWatcher, IWatchableThread thread, ILog log, IStore store, ILocalisedTextProvider textProvider, INotificationManager notificationManager, Action navigateToUpdateView)
    {
        this.log = log;
        this.store = store;
        this.thread = thread;
        this.updatableDeviceWatcher = updatableDeviceWatcher;
        this.textProvider = textProvider;
        this.notificationManager = notificationManager;

        this.updatingDevices = new HashSet<string>();
        this.deviceLookup = new Dictionary<string, IUpdatableDevice>();
        this.deviceWatcherLookup = new Dictionary<string, UpdatableDeviceStatusWatcher>();
        this.navigateToUpdateView = navigateToUpdateView;

        this.safeTimer = new SafeTimer(() =>
        {
            this.ShowUpdateNotificationIfRequired();
        });

        //Check for updates after 30 seconds to give the UI time to load.
        this.safeTimer.FireIn(TimeSpan.FromSeconds(30));

        // Registration is deferred to the thread, so a manager disposed before the callback runs
        // never attaches; isWatching then tells Dispose whether there is a watcher to remove.
        this.thread.Schedule(() =>
        {
            if (this.disposed is false)
            {
                this.updatableDeviceWatcher.Devices.AddWatcher(this);
                this.isWatching = true;
            }
        });
    }

    public void UnorderedClose()
    {
    }

    public void UnorderedInitialised()
    {
    }
    public void UnorderedOpen()
    {
    }
    public void UnorderedAdd(IUpdatableDevice item)
    {
        string mac = item.MacAddress;
        UpdatableDeviceStatusWatcher watcher = new UpdatableDeviceStatusWatcher(item, this.store);

        // Dictionary.Add throws if the MAC is already present, so a second device with the same
        // MAC is rejected.
        this.deviceLookup.Add(mac, item);
        this.deviceWatcherLookup.Add(mac, watcher);
    }

    public void UnorderedRemove(IUpdatableDevice item)
    {
        string mac = item.MacAddress;
        // The indexer throws KeyNotFoundException for a MAC that was never added.
        UpdatableDeviceStatusWatcher watcher = this.deviceWatcherLookup[mac];

        this.deviceLookup.Remove(mac);
        this.deviceWatcherLookup.Remove(mac);

        watcher.Dispose();
    }

    public void UpdateDevice(string macAddress, EDeviceUpdateType updateType)
    {
        if (this.deviceLookup.ContainsKey(macAddress) is false)
        {
            throw new Exception("Can't update device as it's not present?");
        }

        // Only one update per MAC may run at a time; a second request throws until the first
        // continuation clears the entry.
        if (this.updatingDevices.Contains(macAddress))
        {
            throw new Exception("Device is already updating!");
        }

        this.updatingDevices.Add(macAddress);

        this.store.Dispatch(new UpdatableDeviceSetUpdateWorkerStatus(macAddress, EUpdateWorkerStatus.Updating));
        IUpdatableDevice device = this.deviceLookup[macAddress];

        // The error notification and Failed status are the defaults; only an EUpdateStatus.Success
        // result replaces both.
        device.UpdateDevice(updateType).ContinueWith((t) =>
        {
            NotificationBuilder notificationBuilder = new NotificationBuilder(this, string.Format(this.textProvider.Text("DeviceUpdateFailed", "Failed to update {0}"), device.ProductId), () => this.store, ENotificationPriority.Error, ENotificationOptions.None);
            EUpdateWorkerStatus status = EUpdateWorkerStatus.Failed;

            // Update worked, but errored.
            if (t.IsFaulted)
            {
                this.log.With("DeviceUpdateManager", "UpdateDevice").Write("Update for device " + macAddress + " has failed.", t.Exception.GetBaseException());
            }

            // Update worked...
            if (t.IsCompletedSuccessfully)
            {
                EUpdateStatus result = t.Result;

                // Timeout sets a Timeout status but keeps the error notification text. Any value
                // not listed here leaves the status as Failed.
                switch (result)
                {
                    case EUpdateStatus.Success:
                        notificationBuilder = new NotificationBuilder(this, string.Format(this.textProvider.Text("DeviceUpdateSuccess", "Updated {0}"), device.ProductId), () => this.store, ENotificationPriority.Info, ENotificationOptions.None);

                        status = EUpdateWorkerStatus.Success;
                        break;
                    case EUpdateStatus.Failure:
                    case EUpdateStatus.TemporarilyUnavailable:
                        status = EUpdateWorkerStatus.Failed;
                        break;
                    case EUpdateStatus.Timeout:
                        status = EUpdateWorkerStatus.Timeout;
                        break;
                }
            }

            // Cleared before the final status is dispatched, so a retry can be requested as soon
            // as the failure is visible.
            this.updatingDevices.Remove(macAddress);

            this.store.Dispatch(new UpdatableDeviceSetUpdateWorkerStatus(macAddress, status));
            this.notificationManager.ShowNotification(notificationBuilder.Build());
        });
    }

    private void ShowUpdateNotificationIfRequired()
    {
        this.thread.Schedule(() =>
        {
            if (this.disposed)
            {
                return;
            }

            // A device counts only if both hold: for example, a device with UpdateAvailable but
            // SupportsUpdating false is ignored, as is a supporting device whose check status is
            // anything else.
            if (this.updatableDeviceWatcher.Devices.Values.Any(d => d.SupportsUpdating.Value && d.UpdateCheckStatus.Value == EUpdateCheckStatus.UpdateAvailable))
            {
                INotification notification = new NotificationBuilder(this, this.textProvider.Text("DeviceUpdateNotification", "Click to update your systems"), ENotificationDuration.Long, () => this.store, ENotificationPriority.Info, ENotificationOptions.Interactable | ENotificationOptions.ManualDismiss)
                    .SetInteractionAction((_) => { this.navigateToUpdateView?.Invoke(); })
                    .SetIcon(ENotificationIcon.Update)
                    .Build();

                this.notificationManager.ShowNotification(notification);
            }
        });
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Set first so that timer or scheduled callbacks already queued return without acting.
            this.disposed = true;

            if (this.isWatching)
            {
                this.thread.Execute(() => this.updatableDeviceWatcher.Devices.RemoveWatcher(this));
            }

            this.updatableDeviceWatcher.Dispose();
            this.deviceLookup.Clear();
            this.safeTimer.Dispose();
            // The values are copied with ToList before the watchers are disposed, and the
            // dictionary is cleared only afterwards.
            foreach (UpdatableDeviceStatusWatcher watcher in this.deviceWatcherLookup.Values.ToList())
            {
                watcher.Dispose();
            }

            deviceWatcherLookup.Clear();
        }
    }
}
