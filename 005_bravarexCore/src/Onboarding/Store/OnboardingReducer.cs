/*
 * Reduces the onboarding slice of app state and copies the finished flag and the navigation state
 * into persistent settings whenever the slice changes. Each action first updates the onboarding
 * fields. The "Onboarding" navigation sub-reducer then runs on the result, unless startup or an
 * app update already produced the navigation state. Every call returns a freshly built
 * OnboardingState that combines both parts.
 */
using bravarex.Core.Navigation.Store;

using meldaTo;

using Redux;

namespace bravarex.Core.Onboarding.Store
{
    public class OnboardingReducer
    {
        /// <summary>
        /// The settings object receives writes on every state change. This reducer never reads it.
        /// </summary>
        public OnboardingReducer(ILog log, IOnboardingSettings fallbackSettings)
        {
            this.fallbackSettings = fallbackSettings;
            navigationReducer = new NavigationReducerComponent(log, "Onboarding");
        }

        public OnboardingState Reduce(OnboardingState state, IAction action)
        {
            var newState = state;
            ComponentNavigationState newNavigationState = null;

            switch (action)
            {
                case global::Core.Common.Redux.PrepareForStartup prepareAction:
                    {
                        newState = PrepareForStartup(state, prepareAction);
                        // The navigation sub-reducer handles startup itself, so the general pass
                        // below skips it.
                        newNavigationState = navigationReducer.PrepareForStartup(newState.NavigationState, prepareAction);
                        break;
                    }
                case AppUpdated _:
                    // The break leaves the navigation state null, so the general navigation pass
                    // still runs.
                    if (state.HasFinished)
                    {
                        // Already finished onboarding, no further 
                        // action required.
                        break;
                    }

                    // Haven't finished onboarding yet, it's possible
                    // that navigation state from old version isn't
                    // compatible with this one. To be safe, reset
                    // onboarding state so only Welcome's first page
                    // is shown to user.
                    newState = new OnboardingState();
                    // Setting a non-null value here makes the general navigation pass below skip
                    // this action.
                    newNavigationState = ComponentNavigationState.Empty;
                    break;

                case SetOnboardingFinished setOnboardingFinished:
                    newState = SetOnboardingFinished(state, setOnboardingFinished);
                    break;

                case SetOnboardingStep setOnboardingStep:
                    newState = SetOnboardingStep(state, setOnboardingStep);
                    break;
            }

            // The comparison happens before the rebuild below. That rebuild always creates a new
            // object, which would otherwise make every action look like a change.
            bool stateChanged = !ReferenceEquals(newState, state);
            newNavigationState = newNavigationState ?? navigationReducer.Reduce(newState.NavigationState, action);
            stateChanged = stateChanged || (!ReferenceEquals(newNavigationState, newState.NavigationState));
            newState = new OnboardingState(newState.HasFinished, newState.CurrentStep, newNavigationState);

            // Only HasFinished and the navigation state are saved. CurrentStep is not, so state
            // restored from settings starts with no step.
            if (stateChanged)
            {
                UpdateSettings(newState);
            }

            return newState;
        }

        private static OnboardingState SetOnboardingFinished(OnboardingState oldState, SetOnboardingFinished _)
        {
            return new OnboardingState(true, oldState.CurrentStep, oldState.NavigationState);
        }

        private static OnboardingState SetOnboardingStep(OnboardingState oldState, SetOnboardingStep action)
        {
            // Recording a step also resets HasFinished to false.
            return new OnboardingState(false, action.Step, oldState.NavigationState);
        }

        private static OnboardingState PrepareForStartup(OnboardingState oldState, global::Core.Common.Redux.PrepareForStartup _)
        {
            // The copy is a new reference, so startup always counts as a change and the settings
            // are written again.
            return new OnboardingState(oldState.HasFinished, oldState.CurrentStep, oldState.NavigationState);
        }

        private void UpdateSettings(OnboardingState newState)
        {
            fallbackSettings.HasFinished = newState.HasFinished;
            fallbackSettings.NavigationState = newState.NavigationState;
        }

        private readonly IOnboardingSettings fallbackSettings;
        private readonly INavigationReducerComponent navigationReducer;
    }
}
