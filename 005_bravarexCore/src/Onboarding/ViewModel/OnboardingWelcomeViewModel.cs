/*
 * First onboarding screen. Its localised Get Started button dispatches a move-to-next-step action
 * with the source. The middleware turns that action into navigation to privacy-options, carrying
 * the source. The header is hidden.
 */
using System.Collections.Generic;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.Onboarding.Store;

using MvvmCross;
using MvvmCross.Commands;

using CyreTro.Os.App;

namespace bravarex.Core.Onboarding.ViewModel
{
    public sealed class OnboardingWelcomeViewModel : OnboardingStepViewModelBase<DefaultViewModelParams>, IOnboardingWelcomeViewModel
    {
        public OnboardingWelcomeViewModel(string source)
        {
            var localisedTextProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
            Title = localisedTextProvider.Text(key: "Onboarding.Welcome.Title", comment: "Welcome Title");

            // The source passed at construction is sent with each press and becomes the next
            // route's source query value.
            CommandNext = new MvxCommand(() => MoveToNextOnboardingStep(source));
            Buttons = new List<OnboardingButton>
            {
                new OnboardingButton(localisedTextProvider.Text("Onboarding.Button.GetStarted.Title", "Get Started"), CommandNext)
            };
        }

        /// <summary>
        /// There is nothing to prepare, because this screen has no inner view model.
        /// </summary>
        public override void OnInitialized()
        {
        }

        public sealed override string Title
        {
            get;
        }

        public override bool ShowHeader
        {
            get { return false; }
        }

        public IMvxCommand CommandNext
        {
            get;
        }
    }
}
