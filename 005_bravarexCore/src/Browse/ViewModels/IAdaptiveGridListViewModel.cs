/*
 * Endpoint view model that switches between grid and list layouts.
 */
using bravarex.Core.Settings;
using MvvmCross.Commands;

namespace bravarex.Core.Browse.ViewModels
{
    public interface IAdaptiveGridListViewModel : IEndpointViewModel
    {
        /// <summary>
        /// The current mode is exposed next to the app-wide layout preference, so a view can
        /// compare the two. A toggle command and a hide flag control the layout button.
        /// </summary>
        ELayoutMode LayoutMode { get; }

        EAdaptiveLayoutPreference LayoutSettingsPreference { get; }

        bool HideLayoutButton { get; }

        IMvxCommand CommandToggleLayoutMode { get; }

        ESearchBarMode SearchBarMode { get; }

        string SearchBarText { get; }
    }
}
