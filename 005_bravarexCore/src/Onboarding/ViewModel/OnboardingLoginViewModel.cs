/*
 * Onboarding login step that wraps an AuthViewModel and passes it CommandLogin. Login and skip
 * both dispatch a move-to-next-step action with "skipped" and "loginFromPlaylists" hints. The
 * navigation middleware parses these hints to choose the next route. When the screen is shown from
 * the playlists flow, its button reads Back and navigates back instead of skipping.
 */
using System.Collections.Generic;

using bravarex.Core.Account.ViewModels;
using bravarex.Core.Onboarding.Store;

using MvvmCross;
using MvvmCross.Commands;

using CyreTro.Os.App;

namespace bravarex.Core.Onboarding.ViewModel
{
    public class OnboardingLoginViewModel : OnboardingStepViewModelBase<AuthViewModelParams>, IOnboardingLoginViewModel
    {
        public OnboardingLoginViewModel(string source, bool isPresentedFromPlaylistsOnboarding)
        {
            this.isPresentedFromPlaylistsOnboarding = isPresentedFromPlaylistsOnboarding;

            var localisedTextProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
            Title = localisedTextProvider.Text(key: "Onboarding.Login.Title", comment: "Login Title");

            CommandLogin = new MvxCommand(() =>
            {
                var parameters = new Dictionary<string, string>();
                // Values come from bool.ToString, such as "False", which the middleware reads back
                // with bool.Parse.
                parameters.Add("skipped", false.ToString());
                // When this is True, the middleware adds the playlists endpoint and goes to
                // finished rather than to associate-products.
                parameters.Add("loginFromPlaylists", isPresentedFromPlaylistsOnboarding.ToString());
                MoveToNextOnboardingStep(source, parameters);
            });

            InnerViewModel = new AuthViewModel(CommandLogin);

            CommandSkip = new MvxCommand(() =>
            {
                // Outside the playlists flow, a skip sends skipped=True, so the middleware moves
                // straight to finished.
                if (!this.isPresentedFromPlaylistsOnboarding)
                {
                    var parameters = new Dictionary<string, string>
                    {
                        { "skipped", true.ToString() },
                        { "loginFromPlaylists", false.ToString() }
                    };
                    MoveToNextOnboardingStep(source, parameters);
                }
                else
                {
                    // In the playlists flow, this button is labelled Back and dispatches no
                    // onboarding action.
                    CommandNavigateBack.Execute();
                }
            });

            var buttonTitle = isPresentedFromPlaylistsOnboarding
                ? localisedTextProvider.Text("Onboarding.Button.Back.Title", "Back")
                : localisedTextProvider.Text("Onboarding.Button.Skip.Title", "Skip");
            Buttons = new List<OnboardingButton>
            {
                new OnboardingButton(buttonTitle, CommandSkip),
            };
        }

        public override void OnInitialized()
        {
            // The inner auth view model receives this step's own parameters.
            InnerViewModel.Prepare(Parameters);
        }

        public IMvxCommand CommandLogin
        {
            get;
        }

        public IMvxCommand CommandSkip
        {
            get;
        }

        public AuthViewModel InnerViewModel
        {
            get;
        }

        public sealed override string Title
        {
            get;
        }

        public override bool ShowHeader
        {
            get { return true; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The inner view model is owned here and disposed along with this one.
                InnerViewModel.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool isPresentedFromPlaylistsOnboarding;
    }
}
