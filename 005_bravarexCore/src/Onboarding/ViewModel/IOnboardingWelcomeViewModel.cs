/*
 * Welcome onboarding step, prepared with default parameters, with a single Next command.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Onboarding.ViewModel
{
    public interface IOnboardingWelcomeViewModel : IOnboardingStepViewModel<DefaultViewModelParams>
    {
        IMvxCommand CommandNext { get; }
    }
}
