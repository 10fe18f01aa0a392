/*
 * View model for the last onboarding screen. Its single localised Finish button dispatches
 * SetOnboardingFinished and then navigates to the root of the source handler. It has an empty
 * title and no header.
 */
using System.Collections.Generic;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.Onboarding.Store;

using MvvmCross;
using MvvmCross.Commands;

using CyreTro.Os.App;

namespace bravarex.Core.Onboarding.ViewModel
{
    public class OnboardingFinishedViewModel : OnboardingStepViewModelBase<DefaultViewModelParams>, IOnboardingFinishedViewModel
    {
        public OnboardingFinishedViewModel()
        {
            var localisedTextProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
            CommandFinish = new MvxCommand(() =>
            {
                var store = Mvx.IoCProvider.Resolve<Redux.IStore<AppState>>();
                store.Dispatch(new SetOnboardingFinished());
                // SourceHandler comes from this view model's parameters. The middleware's close
                // path navigates the "Onboarding" root instead.
                NavigationService.NavigateRoot(SourceHandler);
            });

            Buttons = new List<OnboardingButton>
            {
                new OnboardingButton(localisedTextProvider.Text("Onboarding.Button.Finish.Title", "Finish"), CommandFinish),
            };
        }

        public override void OnInitialized()
        {
        }

        public override string Title
        {
            get { return ""; }
        }

        public override bool ShowHeader
        {
            get { return false; }
        }

        public IMvxCommand CommandFinish
        {
            get;
        }
    }
}
