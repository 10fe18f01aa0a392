/*
 * Mirrors the live properties of one IUpdatableDevice into the store as actions keyed by its MAC
 * address. The constructor registers the device and creates three long-lived watchers. The
 * SupportsUpdating watcher in turn owns four more, for check status, update information, job
 * message and executor state, which exist only while the device reports that it supports updating.
 * Dispose tears all of them down and then removes the device's entry. All dispatching goes through
 * the AsyncDispatchWatcher base.
 */
using System;
using System.Linq;
using teldaBex;
using teldaBex.Common;
using teldaBex.DeviceUpdates;
using teldaBex.DeviceUpdates.Model;
using CyreTro.Os.App;
using Core.Common.Configuration.DeviceUpdates.Store;
using Core.Common.Support.Store;
using Redux;
using Action = System.Action;

namespace Core.Common.Configuration.DeviceUpdates;

internal class UpdatableDeviceStatusWatcher : AsyncDispatchWatcher
{
    private readonly IUpdatableDevice device;
    private readonly IDisposable deviceWatcher;
    private readonly IDisposable availabilityWatcher;
    private readonly IDisposable productInformationWatcher;
    
    /// <summary>
    /// These four stay null before the first SupportsUpdating notification and while updating is
    /// unsupported. CreateDeviceWatcher rebuilds them together as one set.
    /// </summary>
    private IDisposable? statusWatcher;
    private IDisposable? updateInfoWatcher;
    private IDisposable? updateMessageWatcher;
    private IDisposable? executorRunningWatcher;

    public UpdatableDeviceStatusWatcher(IUpdatableDevice device, IStore store)
        : base(store)
    {
        this.device = device;

        // The add is queued before any watcher is created, because watchers may dispatch at
        // once and their setter actions, queued after it, need the entry to exist.
        Dispatch(new UpdatableDeviceAdd(device.MacAddress));

        deviceWatcher = CreateDeviceWatcher();
        availabilityWatcher = CreateAvailabilityWatcher();
        productInformationWatcher = CreateProductInformationWatcher();
    }

    private IDisposable CreateProductInformationWatcher()
    {
        Action<IProductInformation> dispatchUpdatedProductInformation = newInfo => Dispatch(new UpdatableDeviceSetProductInformation(device.MacAddress, device.ProductId, newInfo.Udn, newInfo.Room, newInfo.Name, newInfo.Model, newInfo.ProductImage, newInfo.SoftwareVersion, newInfo.IsInFallback));
        return device.ProductInformation.CreateWatcher(dispatchUpdatedProductInformation);
    }

    private IDisposable CreateDeviceWatcher()
    {
        // On every change the flag is dispatched first, then the old dependent watchers are
        // dropped and recreated only for true. For example, true, false, true leaves four
        // watchers, then none, then four fresh ones, never two watchers on one property.
        Action<bool> supportUpdatingChanged = supportsUpdating =>
        {
            Dispatch(new UpdatableDeviceSetSupportsUpdate(device.MacAddress, supportsUpdating));

            DisposeExistingWatchers();
            
            if (supportsUpdating)
            {
                Action<EUpdateCheckStatus> dispatchStatus = newStatus => Dispatch(new UpdatableDeviceSetUpdateCheckStatus(device.MacAddress, newStatus));
                statusWatcher = device.UpdateCheckStatus.CreateWatcher(dispatchStatus);
                
                // ExaktUpdates is projected into the store's own ExaktUpdate type, copying only
                // DeviceId and Description.
                Action<IUpdateInformation> dispatchUpdateInfo = newInfo => Dispatch(new UpdatableDeviceSetNewUpdateInformation(device.MacAddress, newInfo.NewFirmwareVersion, newInfo.ReleaseDate, newInfo.ExaktUpdates.Select(x => new Store.ExaktUpdate(){DeviceId = x.DeviceId, Description = x.Description})));
                updateInfoWatcher = device.UpdateInformation.CreateWatcher(dispatchUpdateInfo);
                
                Action<string> dispatchMessage = message => Dispatch(new UpdatableDeviceSetUpdateMessage(device.MacAddress, message));
                updateMessageWatcher = device.UpdateJobMessage.CreateWatcher(dispatchMessage);
                
                Action<bool> dispatchExecutingRunning = newRunning => Dispatch(new UpdatableDeviceSetExecutorRunning(device.MacAddress, newRunning));
                executorRunningWatcher = device.ExecutorRunning.CreateWatcher(dispatchExecutingRunning);
            }
        };
        return device.SupportsUpdating.CreateWatcher(supportUpdatingChanged);
    }
    
    private IDisposable CreateAvailabilityWatcher()
    {
        Action<bool> dispatchAvailability = isAvailable => Dispatch(new UpdatableDeviceSetAvailablity(device.MacAddress, isAvailable));
        return device.IsDeviceAvailable.CreateWatcher(dispatchAvailability);
    }

    private void DisposeExistingWatchers()
    {
        // Each field is nulled after disposal, so a second call skips it. That happens when
        // Dispose runs after updating was turned off.
        statusWatcher?.Dispose();
        statusWatcher = null;
        
        updateInfoWatcher?.Dispose();
        updateInfoWatcher = null;
        
        updateMessageWatcher?.Dispose();
        updateMessageWatcher = null;
        
        executorRunningWatcher?.Dispose();
        executorRunningWatcher = null;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Dependent watchers are disposed before deviceWatcher. The removal is dispatched
            // last, after every watcher, through DispatchWithoutCancellation rather than Dispatch.
            productInformationWatcher.Dispose();
            DisposeExistingWatchers();
            deviceWatcher.Dispose();
            availabilityWatcher.Dispose();
            DispatchWithoutCancellation(new UpdatableDeviceRemove(device.MacAddress));
        }
        base.Dispose(disposing);
    }
}
