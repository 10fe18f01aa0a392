/*
 * Contracts for presenting view models. An IPresentationChange carries ordered lists of show
 * requests, each an MvvmCross request, and close requests, each a hint. IBravarexPresenter
 * receives such changes for tabs, modals and popovers as dictionaries keyed by string, and for
 * onboarding as a single change; each call carries hasFurtherChanges, and PresentationFinished is
 * a separate call. INotificationPresenter shows, replaces and dismisses notifications and replays
 * cached startup ones.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace bravarex.Core.Presentation
{
    public interface ICloseRequest
    {
        BravarexPresentationHint CloseHint { get; }
    }

    public interface IPeldevioSidebarModalDelegate
    {
        IMvxCommand CommandOnRequestToClose { get; }

        IMvxCommand CommandOnLeftSidePressed { get; }

        IMvxCommand CommandOnRightSidePressed { get; }
    }

    public interface IBravarexPresenter
    {
        void ChangeAppTab(MvxViewModelRequest viewModelRequest, string tabKey, bool suggestedAnimationHint);

        void ChangeTabPresentation(
            Dictionary<string, IPresentationChange> requests,
            bool hasFurtherChanges);

        void ChangeModalPresentation(
            Dictionary<string, IPresentationChange> requests,
            bool hasFurtherChanges);

        void ChangePopoverPresentation(
            Dictionary<string, IPresentationChange> requests,
            bool hasFurtherChanges);

        void ChangeOnboardingPresentation(
            IPresentationChange requests,
            bool hasFurtherChanges);

        void PresentationFinished();
    }

    public interface INotificationPresenter
    {
        void Show(global::Core.Common.Notifications.INotification notification);

        /// <summary>
        /// Receives the notification being replaced along with its replacement.
        /// </summary>
        void Update(global::Core.Common.Notifications.INotification oldNotification, global::Core.Common.Notifications.INotification newNotification);

        void Dismiss(global::Core.Common.Notifications.INotification notification);

        void ShowCachedStartupNotifications();
    }

    public interface IPresentationChange
    {
        IReadOnlyList<IShowRequest> ShowRequests { get; }

        IReadOnlyList<ICloseRequest> CloseRequests { get; }
    }

    public interface IShowRequest
    {
        MvxViewModelRequest ViewModelRequest { get; }
    }
}
