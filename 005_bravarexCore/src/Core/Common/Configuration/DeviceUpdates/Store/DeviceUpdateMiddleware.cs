/*
 * Redux middleware that turns the two Perform actions into calls on the device update manager and
 * passes every other action on unchanged. Dispatch returns the usual middleware shape, a function
 * from the next dispatcher to a new one.
 */
using System;
using Redux;
using meldaTo;

namespace Core.Common.Configuration.DeviceUpdates.Store;

public class DeviceUpdateMiddleware<TState>
{
    /// <summary>
    /// Lazy, so the factory runs on the first Perform action rather than at construction, and every
    /// later action reuses that same manager.
    /// </summary>
    private readonly Lazy<IDeviceUpdateManager> deviceUpdateManager;
    private readonly ILog log;

    public DeviceUpdateMiddleware(Func<IDeviceUpdateManager> managerFactory, ILog log)
    {
        deviceUpdateManager = new Lazy<IDeviceUpdateManager>(managerFactory);
        this.log = log;
    }

    public Func<Dispatcher, Dispatcher> Dispatch(IStore<TState> store)
    {
        Dispatcher Middleware(Dispatcher next)
        {
            return new Dispatcher(InnerFunc);

            IAction InnerFunc(IAction action)
            {
                switch (action)
                {
                    // Intercepted actions are returned without calling next, so nothing after this
                    // middleware in the chain sees them.
                    case UpdatableDevicePerformUpdate o:
                        PerformUpdate(o);
                        return o;

                    case UpdatableDevicePerformRecover o:
                        PerformRecovery(o);
                        return o;
                }

                return next(action);
            }
        }

        return Middleware;
    }

    private void PerformUpdate(UpdatableDevicePerformUpdate action)
    {
        // Each address is tried on its own: a throwing call is logged and the loop moves on. With
        // addresses A, B and C, a failure on B still lets C start. An exception thrown by the
        // factory through Value also lands in this catch.
        foreach (var macAddress in action.MacAddresses)
        {
            try
            {
                deviceUpdateManager.Value.UpdateDevice(macAddress, teldaBex.DeviceUpdates.EDeviceUpdateType.StandardUpdate);
            }
            catch (Exception e)
            {
                log.With(nameof(DeviceUpdateMiddleware<TState>), nameof(PerformUpdate)).Write($"UpdateDevice for device {macAddress} failed.", e);
            }
        }
    }

    private void PerformRecovery(UpdatableDevicePerformRecover action)
    {
        foreach (var macAddress in action.MacAddresses)
        {
            try
            {
                deviceUpdateManager.Value.UpdateDevice(macAddress, teldaBex.DeviceUpdates.EDeviceUpdateType.Recover);
            }
            catch (Exception e)
            {
                log.With(nameof(DeviceUpdateMiddleware<TState>), nameof(PerformRecovery)).Write($"Recover for device {macAddress} failed.", e);
            }
        }
    }
}
