/*
 * Persisted onboarding settings with an OnboardingState fallback: whether onboarding finished and
 * its saved component navigation state, both read-write.
 */
using bravarex.Core.Navigation.Store;
using bravarex.Core.Settings.Application;

namespace bravarex.Core.Onboarding.Store
{
    public interface IOnboardingSettings : IFallbackSettings<OnboardingState>
    {
        bool HasFinished { get; set; }
        ComponentNavigationState NavigationState { get; set; }
    }
}
