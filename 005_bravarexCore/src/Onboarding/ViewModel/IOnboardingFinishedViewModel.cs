/*
 * Final onboarding step, prepared with default parameters, offering only a Finish command.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Onboarding.ViewModel
{
    public interface IOnboardingFinishedViewModel : IOnboardingStepViewModel<DefaultViewModelParams>
    {
        IMvxCommand CommandFinish { get; }
    }
}
