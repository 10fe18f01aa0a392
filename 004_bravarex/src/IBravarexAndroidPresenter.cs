/*
 * Android presenter contract holding the tabbed main content presenter, the write-only
 * notification presenter and fragment manager, the onboarding activity, a pending onboarding
 * change and a read-only open-dialog flag.
 */
using AndroidX.Fragment.App;
using bravarex.Core.Presentation;
using bravarex.Onboarding;
using bravarex.ViewUtil;

namespace bravarex
{
    interface IBravarexAndroidPresenter 
    {
        ITabbedFragmentPresenter MainContentPresenter { get; set; }

        INotificationPresenter NotificationPresenter { set; }

        FragmentManager FragmentManager { set; }

        OnboardingActivity OnboardingActivity { get; set; }

        IPresentationChange PendingOnboardingChange { get; set; }

        bool IsDialogOpen { get; }
    }
}
