/*
 * Builds parameterless delegates for UI actions. Each delegate first dispatches an analytics
 * TrackEvent carrying the action type through the store, then runs the caller's work or
 * navigation, bound to the source handler and host route segment given at construction. The
 * variants differ only in navigation: none, going back, going into a destination computed at call
 * time, or a multi-navigation batch that the caller fills in, optionally after going back or to
 * the root, and that is then closed with Complete.
 */
using bravarex.Core.Navigation;
using bravarex.Core.Support.Analytics;
using CyreTro.Os.App;
using Redux;
using System;
using System.Collections.Generic;

namespace bravarex.Core.Common.ViewModels.Actions;

internal class UiActionFactory
{
  private readonly string sourceHandler;
  private readonly IStore<AppState> store;
  private readonly string hostRouteSegment;
  private readonly INavigationService navigationService;

  public UiActionFactory(IStore<AppState> store, string sourceHandler, string hostRouteSegment, INavigationService navigationService)
  {
    Do.Assert(!string.IsNullOrWhiteSpace(sourceHandler), "No source handler");
    Do.Assert(!string.IsNullOrWhiteSpace(hostRouteSegment), "No host route segment");
    Do.Assert(store != null, "Store is null");
    Do.Assert(navigationService != null, "Nav service is null");
    this.store = store;
    this.sourceHandler = sourceHandler;
    this.hostRouteSegment = hostRouteSegment;
    this.navigationService = navigationService;
  }

  public Action CreateAction(string actionType, Action action)
  {
    // Nothing runs until the returned delegate is invoked, and the event is logged again on every
    // invocation.
    return () =>
    {
      LogActionType(actionType, store);
      action();
    };
  }

  public Action CreateAction(string actionType, Action<string> action)
  {
    return () =>
    {
      LogActionType(actionType, store);
      // This overload hands the stored source handler to the work.
      action(sourceHandler);
    };
  }

  public Action CreateActionThatNavigatesBack(string actionType, Action action)
  {
    return () =>
    {
      LogActionType(actionType, store);
      // The work runs before going back.
      action();
      navigationService.NavigateBack(sourceHandler, hostRouteSegment);
    };
  }

  public Action CreateActionThatNavigatesTo(string actionType, Func<NavigateMetadataInformation> infoFunc, bool closeActions = false)
  {
    return () =>
    {
      LogActionType(actionType, store);
      // infoFunc is evaluated on each invocation, so the destination reflects state at click time,
      // not at creation.
      var info = infoFunc();

      if (closeActions)
        navigationService.StartMultiNavigation().ClearOpenActions(sourceHandler).NavigateInto(sourceHandler, info).Complete();
      else
        navigationService.NavigateInto(sourceHandler, info);
    };
  }

  public Action CreateActionWithCustomNavigation(string actionType, Action<string, IMultiNavigation> customNavAction)
  {
    return () =>
    {
      LogActionType(actionType, store);

      var multiNav = navigationService.StartMultiNavigation();
      customNavAction(sourceHandler, multiNav);
      // Complete is only reached if the callback returns normally.
      multiNav.Complete();
    };
  }

  public Action CreateActionWithCustomNavigationThatNavsBackFirst(string actionType, Action<IMultiNavigation> customNavAction)
  {
    return () =>
    {
      LogActionType(actionType, store);

      var multiNav = navigationService.StartMultiNavigation();
      // Going back is queued before the caller's steps, so those steps apply after the back
      // navigation.
      multiNav.NavigateBack(sourceHandler, hostRouteSegment);
      customNavAction(multiNav);
      multiNav.Complete();
    };
  }

  public Action CreateActionWithCustomNavigationThatNavsRootFirst(string actionType, Action<IMultiNavigation> customNavAction)
  {
    return () =>
    {
      LogActionType(actionType, store);

      var multiNav = navigationService.StartMultiNavigation();
      multiNav.NavigateRoot(sourceHandler);
      customNavAction(multiNav);
      multiNav.Complete();
    };
  }

  private static void LogActionType(string actionType, IStore<AppState> store)
  {
    var actionsProps = new Dictionary<string, string>
    {
      { "ActionType", actionType },
    };

    // Every action is logged under the "Actions" event with its type as the single property.
    store.Dispatch(new TrackEvent("Actions", actionsProps));
  }
}
