/*
 * Hosts browsing of one endpoint. It picks which child fragment shows the endpoint's content and
 * which view model each state's fragment receives. The content fragment is the searchable one only
 * for a UPnP root view model. The error state gets the endpoint's problem-solutions view model
 * instead of the endpoint itself.
 */
using AndroidX.Fragment.App;

using bravarex.ViewUtil;


using bravarex.Core;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Browse.UPnP.ViewModels;
using bravarex.Core.Browse.ViewModels.ProblemSolutions;
using bravarex.Core.Common.ViewModels;

namespace bravarex.Browse
{
    internal class AdaptiveListGridView : EndpointViewModelFilterableBaseEndpointFragment<IEndpointViewModel>
    {
        protected override BaseFragment<IEndpointViewModel> CreateContentViewFragment()
        {
            if (IsContentSearchable)
            {
                return new SearchableAdaptiveListGridContentView();
            }

            return new AdaptiveListGridContentView();
        }

        protected override void UpdateViewState()
        {
            // Assumes ViewModel is already set; the endpoint's current state picks the fragment
            // that is shown.
            MoveToState(ViewModel!.EndpointViewModelState);
        }

        protected override void SetViewModelForState(EEndpointViewModelState state, Fragment fragment, IEndpointViewModel viewModel)
        {
            if (state == EEndpointViewModelState.Error)
            {
                SetViewModelOnFragment<IProblemSolutionsViewModel>(fragment, viewModel.ProblemSolutionsViewModel);
                return;
            }

            base.SetViewModelForState(state, fragment, viewModel);
        }

        protected override string StateViewModelPropertyName => nameof(IEndpointViewModel.EndpointViewModelState);

        protected override string PageTitle { get { return ViewModel?.PageTitle ?? string.Empty; } }

        /// <summary>
        /// This is false while no view model is set, so the plain content view is created in that
        /// case.
        /// </summary>
        private bool IsContentSearchable { get => (ViewModel != null && ViewModel is IUPnPRootViewModel); }
    }
}
