/*
 * Onboarding step that wraps the account product-association view model and adds a Next command;
 * it is prepared with default parameters.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Account.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Onboarding.ViewModel
{
    public interface IOnboardingAssociateProductsViewModel : IOnboardingStepViewModel<DefaultViewModelParams>
    {
        IAssociateProductsViewModel InnerViewModel { get; }
        IMvxCommand CommandNext { get; }
    }
}
