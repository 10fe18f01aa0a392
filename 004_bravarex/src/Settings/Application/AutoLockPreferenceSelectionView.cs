/*
 * Selection page for the auto-lock preference. The generic preference choice view provides the
 * behaviour, and this class only supplies AutoLockPreferenceAdapter to label the options.
 */
using bravarex.Core.Settings;
using bravarex.Core.Settings.Application.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.Settings.Application
{
    [Page(Label = "AutoLock")]
    class AutoLockPreferenceSelectionView : PreferenceApplicationChoiceMenuView<AutoLockPreferenceSelectionViewModel, EAutoLockPreference>
    {
        protected override ApplicationChoiceMenuAdapter<ISettingsPreferenceViewModel<EAutoLockPreference>> CreateAdapter() => new AutoLockPreferenceAdapter();
    }
}
