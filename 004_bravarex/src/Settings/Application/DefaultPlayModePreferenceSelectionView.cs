/*
 * Selection page for the default play mode. The generic preference choice view does the work, and
 * this class plugs in DefaultPlayModePreferenceAdapter so each option shows converted text.
 */
using bravarex.Core.Settings;
using bravarex.Core.Settings.Application.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.Settings.Application
{
    [Page(Label = "Default Play Mode")]
    class DefaultPlayModePreferenceSelectionView : PreferenceApplicationChoiceMenuView<DefaultPlayModePreferenceSelectionViewModel, EDefaultPlayModePreference>
    {
        protected override ApplicationChoiceMenuAdapter<ISettingsPreferenceViewModel<EDefaultPlayModePreference>> CreateAdapter() => new DefaultPlayModePreferenceAdapter();
    }
}
