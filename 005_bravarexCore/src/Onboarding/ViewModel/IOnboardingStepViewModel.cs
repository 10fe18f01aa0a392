using bravarex.Core.Common.ViewModels;
using System.Collections.Generic;

namespace bravarex.Core.Onboarding.ViewModel
{
    /// <summary>
    /// Common shape of every onboarding step: a title, header visibility and buttons.
    /// </summary>
    public interface IOnboardingStepViewModel : IBravarexViewModel
    {
        string Title { get; }
        bool ShowHeader { get; }
        IList<OnboardingButton> Buttons { get; }
    }

    /// <summary>
    /// An onboarding step prepared with its own parameters.
    /// </summary>
    public interface IOnboardingStepViewModel<TParams> : IOnboardingStepViewModel
    {
        void Prepare(TParams parameter);
    }
}
