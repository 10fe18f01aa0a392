/*
 * Selection page for the layout preference. The generic preference choice view provides the
 * behaviour, and this class only supplies UPnPLayoutPreferenceAdapter to label the options.
 */
using bravarex.Core.Settings;
using bravarex.Core.Settings.Application.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.Settings.Application
{
    [Page(Label = "UPnP Layout Preference")]
    class UPnPLayoutPreferenceSelectionView : PreferenceApplicationChoiceMenuView<UpnpLayoutPreferencesViewModel, EAdaptiveLayoutPreference>
    {
        protected override ApplicationChoiceMenuAdapter<ISettingsPreferenceViewModel<EAdaptiveLayoutPreference>> CreateAdapter() => new UPnPLayoutPreferenceAdapter();
    }
}
