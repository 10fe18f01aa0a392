/*
 * Onboarding step that hosts the privacy settings view model and a localised Next button. Next
 * dispatches a move-to-next-step action that carries only the source. The middleware maps it from
 * privacy-options to the login route and keeps the source in the query. The inner view model is
 * created here, prepared with this step's parameters on initialization, and disposed with it.
 */
using System.Collections.Generic;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.Onboarding.Store;
using bravarex.Core.Settings.Privacy.ViewModels;

using MvvmCross;
using MvvmCross.Commands;

using CyreTro.Os.App;

namespace bravarex.Core.Onboarding.ViewModel
{
    public class OnboardingPrivacyOptionsViewModel : OnboardingStepViewModelBase<DefaultViewModelParams>, IOnboardingPrivacyOptionsViewModel
    {
        public OnboardingPrivacyOptionsViewModel(string source)
        {
            var localisedTextProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
            Title = localisedTextProvider.Text(key: "Onboarding.PrivacyOptions.Title",
                comment: "Account Privacy Settings Title");

            innerViewModel = new PrivacyViewModel();

            // The source is captured at construction and is sent with every press.
            CommandNext = new MvxCommand(() => MoveToNextOnboardingStep(source));

            Buttons = new List<OnboardingButton>
            {
                new OnboardingButton(localisedTextProvider.Text("Onboarding.Button.Next.Title", "Next"), CommandNext),
            };
        }

        public override void OnInitialized()
        {
            innerViewModel.Prepare(Parameters);
        }

        public IPrivacyViewModel InnerViewModel
        {
            get { return innerViewModel; }
        }

        public IMvxCommand CommandNext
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
                innerViewModel?.Dispose();
                // After disposal, InnerViewModel returns null.
                innerViewModel = null;
            }

            base.Dispose(disposing);
        }

        private PrivacyViewModel innerViewModel;
    }
}
