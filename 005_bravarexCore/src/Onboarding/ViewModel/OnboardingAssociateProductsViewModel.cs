/*
 * Onboarding step that shows an AssociateProductsViewModel beneath a header with a localised title
 * and a single Next button. The button's command moves onboarding on using the source given at
 * construction. The inner view model receives its parameters only when OnInitialized runs.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Account.ViewModels;
using MvvmCross;
using MvvmCross.Commands;
using CyreTro.Os.App;

namespace bravarex.Core.Onboarding.ViewModel
{
    public class OnboardingAssociateProductsViewModel : OnboardingStepViewModelBase<DefaultViewModelParams>, IOnboardingAssociateProductsViewModel
    {
        public OnboardingAssociateProductsViewModel(string source)
        {
            var localisedText = Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>();

            this.Title = localisedText.Text("Onboarding.AssociateProducts.Title", "Associate Products");

            // The lambda captures source, so each instance always advances from the source it was
            // built with.
            CommandNext = new MvxCommand(() =>
            {
                MoveToNextOnboardingStep(source);
            });

            this.InnerViewModel = new AssociateProductsViewModel();

            // The button wraps CommandNext itself, so binding either one runs the same action.
            this.Buttons = new List<OnboardingButton>
            {
                new(localisedText.Text("Onboarding.Button.Next.Title", "Next"), CommandNext),
            };
        }

        public IAssociateProductsViewModel InnerViewModel { get; }

        public sealed override string Title { get; }
        
        public override bool ShowHeader => true;

        public IMvxCommand CommandNext { get; }

        /// <summary>
        /// The inner view model receives this step's parameters only if it derives from
        /// BravarexViewModelBase; otherwise it stays unprepared.
        /// </summary>
        public override void OnInitialized()
        {
            (this.InnerViewModel as BravarexViewModelBase<DefaultViewModelParams>)?.Prepare(this.Parameters);
        }
    }
}
