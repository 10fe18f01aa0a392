/*
 * Appearance-preference chooser screen; all behaviour comes from the generic preference menu, and
 * this only plugs in the adapter that labels appearance values.
 */
using bravarex.Core.Settings;
using bravarex.Core.Settings.Application.ViewModels;

namespace bravarex.Settings.Application
{
    internal class AppAppearancePreferenceSelectionView : PreferenceApplicationChoiceMenuView<AppAppearancePreferenceViewModel, EAppAppearancePreference>
    {
        protected override ApplicationChoiceMenuAdapter<ISettingsPreferenceViewModel<EAppAppearancePreference>> CreateAdapter() => new AppAppearancePreferenceAdapter();
    }
}
