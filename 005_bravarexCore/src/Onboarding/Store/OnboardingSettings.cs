/*
 * Persists the onboarding finished flag and navigation state through ISettings under two fixed
 * keys, and rebuilds an OnboardingState from them. Missing keys read as false and
 * ComponentNavigationState.Empty.
 */
using bravarex.Core.Navigation.Store;
using bravarex.Core.Settings.Application;

using evtaFen;

namespace bravarex.Core.Onboarding.Store
{
    public class OnboardingSettings : IOnboardingSettings
    {
        public OnboardingSettings(ISettings bravarexSettings)
        {
            settings = bravarexSettings;
        }

        public bool HasFinished
        {
            get { return settings.GetValueOrDefault(kHasFinished, false); }
            set { settings.AddOrUpdateValue(kHasFinished, value); }
        }

        public ComponentNavigationState NavigationState
        {
            get { return settings.GetValueOrDefault(kNavigationState, ComponentNavigationState.Empty); }
            set { settings.AddOrUpdateValue(kNavigationState, value); }
        }

        public OnboardingState ToState()
        {
            // The current step is not stored, so restored state has no step. Startup then reopens
            // welcome unless onboarding has finished.
            return new OnboardingState(HasFinished, string.Empty, NavigationState);
        }

        public const string kHasFinished = "onboardingHasFinished";
        public const string kNavigationState = "onboarding::navigation";

        private readonly ISettings settings;
    }
}
