/*
 * Forwards update-availability events from the injected IAutoUpdate into the Redux store as
 * actions. The constructor subscribes, the handler picks one of two actions to dispatch, and
 * Dispose unsubscribes.
 */
using bravarex.Core.Settings.AppUpdate.Store;
using MvvmCross;
using ohAutoUpdate;
using ohAutoUpdate.Interfaces;
using Redux;

namespace bravarex.Core.Settings.AppUpdate;

public class AppUpdateManager : IDisposable
{
    /// <summary>
    /// Resolved from the MvvmCross container during construction, so the store must be registered
    /// before any instance is created.
    /// </summary>
    private readonly IStore<AppState> store =
        Mvx.IoCProvider.Resolve<IStore<AppState>>();

    private readonly IAutoUpdate update;
    
    
    public AppUpdateManager(IAutoUpdate update)
    {
        this.update = update;

        this.update.EventUpdateAvailabilityChanged +=
            EventUpdateAvailabilityChanged;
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
            // Detaching stops the update source from keeping this instance alive and from
            // dispatching through it after disposal.
            update.EventUpdateAvailabilityChanged -=
                EventUpdateAvailabilityChanged;
        }
    }
    
    private void EventUpdateAvailabilityChanged(object? sender,
        EventArgsUpdateAvailability e)
    {
        if (e.IsAvailable)
        {
            Dispatch(new AppUpdateSetAvailable(e.Info.Version, e.Info.Notes));
            return;
        }

        Dispatch(new AppUpdateSetNotAvailable());
    }

    private void Dispatch(IAction action)
    {
        store.Dispatch(action);
    }
}
