/*
 * Onboarding login step prepared with auth parameters; it wraps a concrete AuthViewModel and
 * offers login and skip commands.
 */
using bravarex.Core.Account.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Onboarding.ViewModel
{
    public interface IOnboardingLoginViewModel : IOnboardingStepViewModel<AuthViewModelParams>
    {
        IMvxCommand CommandLogin { get; }
        IMvxCommand CommandSkip { get; }
        AuthViewModel InnerViewModel { get; }
    }
}
