/*
 * Redux actions for onboarding: one marks onboarding as finished, one records the name of the
 * current step, and one asks the navigation middleware to advance from a given route with query
 * parameters for the next route.
 */
using System.Collections.Generic;

using Redux;

namespace bravarex.Core.Onboarding.Store
{
    internal class SetOnboardingFinished : IAction
    {
    }

    internal class SetOnboardingStep : IAction
    {
        public SetOnboardingStep(string step)
        {
            Step = step;
        }

        public string Step
        {
            get;
        }
    }

    // Called within onboarding navigation.
    internal class OnboardingMoveToNextStep : IAction
    {
        public OnboardingMoveToNextStep(string currentStepRoute, IReadOnlyDictionary<string, string> nextRouteParams)
        {
            CurrentStepRoute = currentStepRoute;
            NextRouteParams = nextRouteParams;
        }

        public string CurrentStepRoute
        {
            get;
        }

        /// <summary>
        /// Can be null, and the query builder then adds no query string. Leaving the login route,
        /// though, requires a "skipped" entry.
        /// </summary>
        public IReadOnlyDictionary<string, string> NextRouteParams
        {
            get;
        }
    }
}
