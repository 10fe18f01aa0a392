/*
 * Redux middleware that intercepts TrackEvent actions, hands their key and properties to the
 * tracking manager, and returns them without calling next, so later middleware and reducers never
 * see them; every other action passes through unchanged.
 */
using System;
using Redux;
using MvvmCross;
using CyreTro.Os.App;

namespace bravarex.Core.Support.Analytics
{
  public class TrackingMiddleware 
  {
    /// <summary>
    /// Resolved on the first tracked event, not at construction.
    /// </summary>
    private readonly Lazy<ITrackingManager> trackingService = 
      new Lazy<ITrackingManager>(() => Mvx.IoCProvider.Resolve<ITrackingManager>());
    
    public Func<Dispatcher, Dispatcher> Dispatch(
       IStore<AppState> store) => 
          next => (action => 
          {
            if (action is TrackEvent)
            {
              var trackingAction = (TrackEvent)action;
              this.TrackEvent(trackingAction);

              return action;
            }

            return next(action);
          });

      private void TrackEvent(TrackEvent action)
      {
        trackingService.Value.Track(action.Key, action.Properties);
      }
  }
}
