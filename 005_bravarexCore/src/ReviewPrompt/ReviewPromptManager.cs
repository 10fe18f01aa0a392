/*
 * Decides when to show an in-app rating request or a chain of feedback and review notifications,
 * using counters, versions and dates kept in the ReviewPrompt slice of the Redux store. The
 * constructor subscribes to the store, and Update copies each new ReviewPrompt state into private
 * fields. Every change goes out as a dispatched action, never as a direct field write.
 * RecordUserActionAndPromptReviewIfAppropriate is the entry point: it checks the version and
 * update status, tries a rating, then a review, and otherwise counts the action. The review
 * notifications chain through button handlers that lead to the store review page, the feedback
 * screen, opt-out or a 30-day back-off.
 */
using System;
using System.Collections.Generic;
using Redux;
using bravarex.Core;
using System.Reactive;
using System.Reactive.Linq;
using meldaTo;
using MvvmCross;
using bravarex.Core.ReviewPrompt.Store;
using bravarex.Core.Navigation;
using Core.Common.Notifications;

namespace bravarex.Core.ReviewPrompt
{
    public class ReviewPromptManager : IReviewPromptManager, IDisposable
    {
        /* ---------------- App Ids Start ---------------- */

        // Received from App Store Connect
        private const string kLeaveAReviewURL = "https://apps.apple.com/app/idYOUR_APP_ID?action=write-review";

        /* ---------------- App Ids End ---------------- */

        /* ---------------- Constants Start ---------------- */

        private const int kMinActionCountForRating = 100;   // 100
        /// <summary>
        /// ActionCountMetForReview adds this to the rating threshold, so a review needs more than
        /// 200 recorded actions.
        /// </summary>
        private const int kMinActionCountForReview = 100;   // 100

        private const int kMinInstallDaysForRating = 14;    // 14
        /// <summary>
        /// ShouldAskForReview adds this to the rating install days, so a new version waits 28 days
        /// from first run before a review.
        /// </summary>
        private const int kMinInstallDaysForReview = 14;    // 14

        /// <summary>
        /// Counted from dateOfLastRatingPrompt, and applied only when lastVersionRated equals the
        /// current version.
        /// </summary>
        private const int kCooldownDaysForRating = 120;     // 120
        /// <summary>
        /// Counted from dateOfLastReviewPrompt, and applied only when lastVersionReviewed equals
        /// the current version and no ask-later request is pending.
        /// </summary>
        private const int kCooldownDaysForReview = 365;     // 365

        /// <summary>
        /// Checked before the per-version review cooldown, so a pending ask-later request replaces
        /// the 365-day wait with 30 days.
        /// </summary>
        private const int kBackOffDaysToAskLater = 30;      // 30

        /* ---------------- Constants End ---------------- */

        private readonly IStore<AppState> store = Mvx.IoCProvider.Resolve<IStore<AppState>>();

        /// <summary>
        /// Cached copies of the store's ReviewPrompt state; only Update writes them.
        /// </summary>
        private uint actionCount = 0;
        private bool userHasRequestedOptOut = false;
        private bool userHasRequestedAskLater = false;

        /// <summary>
        /// Read once in the constructor; all version checks use exact string Equals against it.
        /// </summary>
        private string currentVersion = string.Empty;

        private string trackedVersion = string.Empty;
        private string lastVersionRated = string.Empty;
        private string lastVersionReviewed = string.Empty;

        /// <summary>
        /// With the MinValue default, AddDays gives a date far in the past, so a date that was
        /// never set never holds a prompt back.
        /// </summary>
        private DateTime dateOfFirstRunForVersion = DateTime.MinValue;
        private DateTime dateOfLastRatingPrompt = DateTime.MinValue;
        private DateTime dateOfLastReviewPrompt = DateTime.MinValue;

        private readonly IDisposable storeSubscription;

        /// <summary>
        /// Lazy, so the presenter and notification manager are resolved only when a prompt is first
        /// shown.
        /// </summary>
        private Lazy<IReviewPromptPresenter> presenter;
        private Lazy<INotificationManager> notificationManager;

        public ReviewPromptManager()
        {
            currentVersion = store.GetState().Settings.About.Version;

            presenter = new Lazy<IReviewPromptPresenter>(() => Mvx.IoCProvider.Resolve<IReviewPromptPresenter>());
            notificationManager = new Lazy<INotificationManager>(() => Mvx.IoCProvider.Resolve<INotificationManager>());

            // Filters the store stream on a wrapper around the ReviewPrompt slice, so Update runs
            // only when that wrapped value differs from the previous one.
            storeSubscription = store.DistinctUntilChanged(state => new Utility.ReferenceWrapper<ReviewPromptState>(state.ReviewPrompt)).Subscribe((state) =>
            {
                try
                {
                    // Exceptions from Update are caught and logged here instead of leaving the
                    // observer.
                    Update(state.ReviewPrompt);
                }
                catch (Exception ex)
                {
                    Mvx.IoCProvider.Resolve<ILog>().With("ReviewPromptViewModel", "ctr()").Write($"Subscribe error {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Releases only the store subscription; there are no unmanaged resources to free.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                storeSubscription.Dispose();
            }
        }

        void Update(ReviewPromptState state)
        {
            actionCount = state.ActionCount;
            userHasRequestedOptOut = state.UserHasRequestedOptOut;
            userHasRequestedAskLater = state.UserHasRequestedAskLater;
            trackedVersion = state.TrackedVersion;
            lastVersionRated = state.LastVersionRated;
            lastVersionReviewed = state.LastVersionReviewed;
            dateOfFirstRunForVersion = state.DateOfFirstRunForVersion;
            dateOfLastRatingPrompt = state.DateOfLastRatingPrompt;
            dateOfLastReviewPrompt = state.DateOfLastReviewPrompt;
        }

        /// <summary>
        /// Order matters: a rating wins over a review, and the action is counted only when neither
        /// is shown, so a call that prompts does not add to actionCount.
        /// </summary>
        public void RecordUserActionAndPromptReviewIfAppropriate()
        {
            if (IsValidVersion())
            {
                if (ShouldAskForRating())
                {
                    // Version and date are recorded before presenting, so the next call sees the
                    // 120-day cooldown.
                    store.Dispatch(new ReviewPromptSetLastVersionRated(currentVersion));
                    store.Dispatch(new ReviewPromptSetDateOfLastRatingPrompt(DateTime.Now));
                    presenter.Value.RequestAppRating();
                }
                else if (ShouldAskForReview())
                {
                    RequestAppFeedbackOrReview();
                }
                else
                {
                    IncrementActionCount();
                }
            }
        }

        /// <summary>
        /// A user-initiated review skips all thresholds, but is still blocked while an app update
        /// is available.
        /// </summary>
        public void UserRequestedToLeaveReview()
        {
            if (IsValidVersion())
            {
                OpenAppStoreReview();
            }
        }

        /// <summary>
        /// The stored date starts the 30-day back-off: asked on day 0, ShouldAskForReview returns
        /// false until day 30.
        /// </summary>
        public void AskMeLater()
        {
            store.Dispatch(new ReviewPromptSetUserHasRequestedAskLater(true));
            store.Dispatch(new ReviewPromptSetDateOfLastReviewPrompt(DateTime.Now));
        }

        /// <summary>
        /// Declining starts the 365-day cooldown for this version and clears any ask-later request.
        /// </summary>
        public void ReviewFeedbackDeclined()
        {
            store.Dispatch(new ReviewPromptSetUserHasRequestedAskLater(false));
            store.Dispatch(new ReviewPromptSetDateOfLastReviewPrompt(DateTime.Now));
            store.Dispatch(new ReviewPromptSetLastVersionReviewed(currentVersion));
        }

        /// <summary>
        /// ShouldAskForRating does not read this flag, so it suppresses only the review path.
        /// </summary>
        public void DontAskAgain()
        {
            store.Dispatch(new ReviewPromptSetUserHasRequestedOptOut(true));
        }

        /// <summary>
        /// Strictly greater: 100 actions does not qualify, 101 does.
        /// </summary>
        bool ActionCountMetForRating => actionCount > kMinActionCountForRating;
        /// <summary>
        /// Needs more than 100 + 100, so 200 fails and 201 passes.
        /// </summary>
        bool ActionCountMetForReview => actionCount > kMinActionCountForReview + kMinActionCountForRating;

        /// <summary>
        /// Has side effects: on a version change it sets the tracked version, resets the action
        /// count and stamps the first-run date. It returns false while an update is available,
        /// whether or not that reset happened.
        /// </summary>
        bool IsValidVersion()
        {
            if (currentVersion.Equals(trackedVersion) == false)
            {
                // Reset stats on update of new version
                store.Dispatch(new ReviewPromptSetTrackedVersion(currentVersion));
                store.Dispatch(new ReviewPromptResetActionCount());
                store.Dispatch(new ReviewPromptSetDateOfFirstRunForVersion(DateTime.Now));
            }

            // If device has a new update available, dont request to rate / leave review as it wont be valid
            var appUpdateInfo = store.GetState().Settings.AppUpdate;
            if (appUpdateInfo.Available == true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repeats the version check so the increment always applies to the count for the current
        /// version.
        /// </summary>
        void IncrementActionCount()
        {
            if (currentVersion.Equals(trackedVersion) == false)
            {
                // Reset stats on update of new version
                store.Dispatch(new ReviewPromptSetTrackedVersion(currentVersion));
                store.Dispatch(new ReviewPromptResetActionCount());
                store.Dispatch(new ReviewPromptSetDateOfFirstRunForVersion(DateTime.Now));
            }

            store.Dispatch(new ReviewPromptIncrementActionCount());
        }

        /// <summary>
        /// Same version: only the 120-day cooldown since the last rating prompt counts, with no
        /// action threshold. New version: both rules must hold. Example: first run on day 0 with
        /// 150 actions gives false on day 10 and true on day 14.
        /// </summary>
        bool ShouldAskForRating()
        {
            // If the feature is not enabled, return 
            if (FeatureToggles.Current.RatingPromptEnabled == false)
            {
                return false;
            }

            var shouldAsk = true;
            var now = DateTime.Now;

            if (currentVersion.Equals(lastVersionRated))
            {
                // When user has rated for the same version before, wait for 120 days until user rates again
                var requestDate = dateOfLastRatingPrompt.AddDays(kCooldownDaysForRating);
                if (now < requestDate)
                {
                    shouldAsk = false;
                }
            }
            else
            {
                // When user has not rated for the same version before, wait for 14 days from first install and 100 actions
                var requestDate = dateOfFirstRunForVersion.AddDays(kMinInstallDaysForRating);
                if (ActionCountMetForRating == false || now < requestDate)
                {
                    shouldAsk = false;
                }
            }

            return shouldAsk;
        }

        /// <summary>
        /// Rules are checked in order: opt-out or disabled feature, then ask-later back-off, then
        /// same-version cooldown, then the new-version thresholds. Only one branch decides.
        /// </summary>
        bool ShouldAskForReview()
        {
            // If the feature is not enabled, return 
            if (FeatureToggles.Current.ReviewPromptEnabled == false || userHasRequestedOptOut == true)
            {
                return false;
            }

            var shouldAsk = true;
            var now = DateTime.Now;

            if (userHasRequestedAskLater == true)
            {
                // When user has requested to ask for review later, wait for 30 days from when user last reviewed
                var requestDate = dateOfLastReviewPrompt.AddDays(kBackOffDaysToAskLater);
                if (now < requestDate)
                {
                    shouldAsk = false;
                }
            }
            else if (currentVersion.Equals(lastVersionReviewed))
            {
                // When user has reviewed for the same version before, wait for 365 days until user reviews again
                var requestDate = dateOfLastReviewPrompt.AddDays(kCooldownDaysForReview);
                if (now < requestDate)
                {
                    shouldAsk = false;
                }
            }
            else
            {
                // When user has not reviewed for the same version before, wait for 28 days from first install and 200 actions
                var requestDate = dateOfFirstRunForVersion.AddDays(kMinInstallDaysForReview + kMinInstallDaysForRating);
                // Example: on a new version with 201 actions, false on day 27 after first run and
                // true from day 28; with 200 actions it stays false.
                if (ActionCountMetForReview == false || now < requestDate)
                {
                    shouldAsk = false;
                }
            }

            return shouldAsk;
        }

        /// <summary>
        /// Writes the same fields as ReviewFeedbackDeclined, so opening the store page also starts
        /// the 365-day review cooldown for this version.
        /// </summary>
        void OpenAppStoreReview()
        {
            store.Dispatch(new ReviewPromptSetUserHasRequestedAskLater(false));
            store.Dispatch(new ReviewPromptSetDateOfLastReviewPrompt(DateTime.Now));
            store.Dispatch(new ReviewPromptSetLastVersionReviewed(currentVersion));

            presenter.Value.OpenAppStoreReview();
        }

        /// <summary>
        /// First step of the review flow. Yes goes to the review prompt, No to the feedback prompt,
        /// and Ask me later to AskMeLater.
        /// </summary>
        void RequestAppFeedbackOrReview()
        {
            // Show notification to request feedback
            var feedbackBuilder = new NotificationBuilder(this, "Are you enjoying using the Contoso app?", ENotificationDuration.Indefinite, () => store, ENotificationPriority.Info, ENotificationOptions.None);

            var yesButton = new NotificationButtonInfo();
            yesButton.Title = "Yes";
            yesButton.InvocationHandler = () => RequestAppReviewPrompt();
            var noButton = new NotificationButtonInfo();
            noButton.Title = "No";
            noButton.InvocationHandler = () => RequestAppFeedbackPrompt();
            var notNowButton = new NotificationButtonInfo();
            notNowButton.Title = "Ask me later";
            notNowButton.InvocationHandler = () => AskMeLater();

            feedbackBuilder.AddCustomButtons(new List<NotificationButtonInfo>() { yesButton, noButton, notNowButton });

            notificationManager.Value.ShowNotification(feedbackBuilder.Build());
        }

        /// <summary>
        /// Reached after a negative answer. Yes opens the feedback screen, No sets the opt-out
        /// flag, and Ask me later starts the 30-day back-off.
        /// </summary>
        void RequestAppFeedbackPrompt()
        {
            // Show notification to inform user of sending feedback
            var feedbackBuilder = new NotificationBuilder(this, "Sorry to hear that, would you like to leave us some feedback on what we could do better?", ENotificationDuration.Indefinite, () => store, ENotificationPriority.Info, ENotificationOptions.None);

            var yesButton = new NotificationButtonInfo();
            yesButton.Title = "Yes";
            yesButton.InvocationHandler = () => NavigateToFeedbackScreen();
            var noButton = new NotificationButtonInfo();
            noButton.Title = "No";
            noButton.InvocationHandler = () => DontAskAgain();
            var notNowButton = new NotificationButtonInfo();
            notNowButton.Title = "Ask me later";
            notNowButton.InvocationHandler = () => AskMeLater();

            feedbackBuilder.AddCustomButtons(new List<NotificationButtonInfo>() { yesButton, noButton, notNowButton });

            notificationManager.Value.ShowNotification(feedbackBuilder.Build());
        }

        /// <summary>
        /// Reached after a positive answer. Yes opens the store review page, No records a decline,
        /// and Ask me later starts the back-off.
        /// </summary>
        void RequestAppReviewPrompt()
        {
            // Show notification to inform user of writing a review
            var notificationBuilder = new NotificationBuilder(this, "That's great! Would you like to leave us a review?", ENotificationDuration.Indefinite, () => store, ENotificationPriority.Info, ENotificationOptions.None);

            var yesButton = new NotificationButtonInfo();
            yesButton.Title = "Yes";
            yesButton.InvocationHandler = () => OpenAppStoreReview();
            var noButton = new NotificationButtonInfo();
            noButton.Title = "No";
            noButton.InvocationHandler = () => ReviewFeedbackDeclined();
            var notNowButton = new NotificationButtonInfo();
            notNowButton.Title = "Ask me later";
            notNowButton.InvocationHandler = () => AskMeLater();

            notificationBuilder.AddCustomButtons(new List<NotificationButtonInfo>() { yesButton, noButton, notNowButton });

            notificationManager.Value.ShowNotification(notificationBuilder.Build());
        }

        /// <summary>
        /// Marks this version as reviewed before navigating, so sending feedback starts the same
        /// 365-day cooldown as a store review.
        /// </summary>
        void NavigateToFeedbackScreen()
        {
            store.Dispatch(new ReviewPromptSetUserHasRequestedAskLater(false));
            store.Dispatch(new ReviewPromptSetDateOfLastReviewPrompt(DateTime.Now));
            store.Dispatch(new ReviewPromptSetLastVersionReviewed(currentVersion));

            var navigator = Mvx.IoCProvider.Resolve<INavigationService>();

            var firstPartCategoryId = "settings_root";
            var secondPartCategoryId = "tornelio";

            // The chained steps select the root tab, open the More settings category, then the
            // second category with a query flag; Complete ends the chain.
            navigator
               .StartMultiNavigation()
                   // Select room tab
                   .NavigateRoot("Rooms")
                   // Navigate into More section
                   .NavigateInto("More", firstPartCategoryId)
                   // Navigate into the report section
                   .NavigateInto("More", $"{secondPartCategoryId}?from-main-view=true")
                   .Complete();
        }

        /// <summary>
        /// The finalizer is suppressed because Dispose(true) has already released the subscription.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
