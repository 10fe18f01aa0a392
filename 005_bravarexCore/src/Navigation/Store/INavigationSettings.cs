/*
 * Persisted navigation settings with a NavigationState fallback and the selected tab key.
 */
using bravarex.Core.Settings.Application;

namespace bravarex.Core.Navigation.Store
{
    public interface INavigationSettings : IFallbackSettings<NavigationState>
    {
        string SelectedTabKey { get; set; }
    }
}
