/*
 * Saves the selected tab under one settings key and builds the initial navigation state from it,
 * with every modal route empty.
 */
namespace bravarex.Core.Navigation.Store
{
    /// <summary>
    /// Keeps the selected tab in app settings; the modal routes always start closed.
    /// </summary>
    internal class NavigationSettings : INavigationSettings
    {
        private const string kSelectedTab = "Navigation::SelectedTab";

        private readonly evtaFen.ISettings settings;

        public NavigationSettings(evtaFen.ISettings settings)
        {
            this.settings = settings;
        }

        public string SelectedTabKey
        {
            // When no tab has been stored, the default tab id is returned.
            get => settings.GetValueOrDefault(kSelectedTab, NavigationService.kDefaultTabId);
            set => settings.AddOrUpdateValue(kSelectedTab, value);
        }

        public NavigationState ToState()
        {
            var empty = ComponentNavigationState.Empty;
            return new NavigationState(SelectedTabKey, empty, empty, empty, empty, empty, empty);
        }
    }
}
