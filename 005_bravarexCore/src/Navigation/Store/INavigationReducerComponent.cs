using Redux;

namespace bravarex.Core.Navigation.Store
{
    /// <summary>
    /// Optional hook run at startup on each handler route; it returns the route to keep.
    /// </summary>
    internal delegate string PrepareForStartupDelegete(
            // str of route for handler
            string route,
            // ref param used to hold actions to remove, for the handler
            // NOTE: we do not find any actions to remove here, just add keys to list passed in
            System.Collections.Generic.ICollection<string> actionsToRemove);

    interface INavigationReducerComponent
    {
        /// <summary>
        /// Restores a handler's navigation state at startup; additionalReduction may be null.
        /// </summary>
        ComponentNavigationState PrepareForStartup(
            ComponentNavigationState previousState,
            global::Core.Common.Redux.PrepareForStartup startupAction,
            PrepareForStartupDelegete additionalReduction = null);

        ComponentNavigationState Reduce(ComponentNavigationState previousState, IAction action);
    }
}
