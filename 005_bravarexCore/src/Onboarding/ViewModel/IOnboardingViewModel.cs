/*
 * Hosts the onboarding flow: the current step view model, its step name, a float progress value
 * and the source id; it is disposable.
 */
using MvvmCross.ViewModels;
using System;

namespace bravarex.Core.Onboarding.ViewModel
{
    public interface IOnboardingViewModel : IMvxNotifyPropertyChanged, IMvxViewModel, IDisposable
    {
        string SourceId { get; }
        string CurrentStep { get; }
        float Progress { get; }

        IOnboardingStepViewModel InnerViewModel { get; }
    }
}
