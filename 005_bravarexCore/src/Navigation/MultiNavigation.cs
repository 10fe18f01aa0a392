/*
 * Builder that collects navigation actions in the order they are called and sends them to the
 * store as one NavigateMultiAction when Complete is called. Each method appends one action and
 * returns the same instance, so calls can be chained. Until Complete is called, nothing is
 * dispatched.
 */
using System.Collections.Generic;
using System.Linq;
using bravarex.Core.Navigation.Store;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Navigation;

internal class MultiNavigation : IMultiNavigation
{
    private readonly IStore<AppState> store;
    private readonly List<NavigationAction> actions;

    public MultiNavigation(IStore<AppState> store)
    {
        this.store = store;
        actions = [];
    }

    /// <summary>
    /// Exposes the builder's own live list rather than a snapshot.
    /// </summary>
    internal List<NavigationAction> Actions => actions;

    public IMultiNavigation ChangeAppTab(string tabId)
    {
        actions.Add(new ChangeAppTab(tabId));
        return this;
    }


    public IMultiNavigation NavigateTo(string handler, string newRoute)
    {
        actions.Add(new NavigateTo(handler, newRoute));
        return this;
    }

    public IMultiNavigation NavigateInto(string handler, string routeSegment)
    {
        actions.Add(new NavigateInto(handler, routeSegment));
        return this;
    }

    /// <summary>
    /// These two overloads choose the action type from the argument type: metadata navigation or
    /// "more" navigation.
    /// </summary>
    public IMultiNavigation NavigateInto(string handler, NavigateMetadataInformation navigationInformation)
    {
        actions.Add(new NavigateMetadata(handler, navigationInformation));
        return this;
    }

    public IMultiNavigation NavigateInto(string handler, NavigateMoreInformation navigationInformation)
    {
        actions.Add(new NavigateMore(handler, navigationInformation));
        return this;
    }

    public IMultiNavigation NavigateBack(string handler, string vmSegment)
    {
        actions.Add(new NavigateBack(handler, vmSegment));
        return this;
    }

    public IMultiNavigation NavigateRoot(string handler)
    {
        actions.Add(new NavigateRoot(handler));
        return this;
    }

    public IMultiNavigation ClearOpenActions(string handler)
    {
        actions.Add(new NavigateClearOpenActions(handler));
        return this;
    }

    public void Complete()
    {
        // An empty queue is reported through Do.Assert.
        Do.Assert(actions.Any(), $"{nameof(MultiNavigation)} completed without adding any actions");

        // All the queued steps go out in a single action, in the order they were added.
        var action = new NavigateMultiAction(actions);
        store.Dispatch(action);
    }
}
