/*
 * Onboarding step that wraps the privacy settings view model and adds a Next command, prepared
 * with default parameters.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Onboarding.ViewModel
{
    public interface IOnboardingPrivacyOptionsViewModel : IOnboardingStepViewModel<DefaultViewModelParams>
    {
        Settings.Privacy.ViewModels.IPrivacyViewModel InnerViewModel { get; }
        IMvxCommand CommandNext { get; }
    }
}
