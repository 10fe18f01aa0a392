/*
 * Routes the Onboarding segment through an OnboardingNavigationHandler, reading navigation state
 * from the store's Onboarding.NavigationState.
 */
using bravarex.Core.Navigation;
using bravarex.Core.Onboarding.ViewModel;
using Redux;

namespace bravarex.Core.Onboarding
{
    internal class OnboardingRouter : Router
    {
        public const string kBaseSegment = "Onboarding";

        static OnboardingRouter()
        {
            // Copies kAllSteps once, so later changes to that public array are not seen through
            // OnboardingSteps.
            OnboardingSteps = new List<string>(OnboardingRoutes.kAllSteps);
        }

        public OnboardingRouter(
            IStore<AppState> store
        ) : base(
                kBaseSegment,
                kBaseSegment,
                store,
                new OnboardingNavigationHandler(),
                state => state.Onboarding.NavigationState)
        {
        }

        public static IEnumerable<string> OnboardingSteps { get; }
    }
}
