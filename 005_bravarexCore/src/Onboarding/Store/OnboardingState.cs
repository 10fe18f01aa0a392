/*
 * Immutable onboarding slice of app state: whether onboarding has finished, the current step name,
 * and the onboarding component's navigation state. The parameterless constructor gives the
 * not-yet-begun state. JsonConstructor makes Json.NET deserialize through the three-argument
 * constructor, because the properties are get-only.
 */
using bravarex.Core.Navigation.Store;

using Newtonsoft.Json;

namespace bravarex.Core.Onboarding.Store
{
    public class OnboardingState
    {
        public OnboardingState()
        {
            HasFinished = false;
            CurrentStep = string.Empty;
            NavigationState = ComponentNavigationState.Empty;
        }

        [JsonConstructor]
        public OnboardingState(bool hasFinished, string currentStep, ComponentNavigationState navigationState)
        {
            HasFinished = hasFinished;
            CurrentStep = currentStep;
            NavigationState = navigationState;
        }

        public bool HasFinished
        {
            get;
        }

        public string CurrentStep
        {
            get;
        }

        public ComponentNavigationState NavigationState
        {
            get;
        }
    }
}
