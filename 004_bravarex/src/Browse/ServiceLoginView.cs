/*
 * Content of the service login dialog: a header with the service logo and text above a container
 * whose child fragment follows the view model's ViewModelState. Each state change moves to the
 * fragment built by CreateFragmentFor and hides the header while OAuth is shown. The OAuth
 * fragment receives the nested OAuthLoginViewModel, while every other state's fragment gets this
 * view model through the base class. OnStart asks the view model to work out whether work is
 * needed, and the dialog title and close action are exposed through IDialogDisplayedContent.
 */
using AndroidX.Fragment.App;

using Android.Views;
using Android.Widget;
using Android.OS;

using bravarex.Core.Browse.ViewModels;
using bravarex.Core.ValueConverters;
using bravarex.Extensions;
using System.Collections.Generic;
using System;
using bravarex.ViewUtil;

#nullable enable
namespace bravarex.Browse
{
    class ServiceLoginView : ViewUtil.StateSwitchingFragment<EServiceLoginViewModelState, IServiceLoginViewModel>, IDialogDisplayedContent
    {
        private TextView? headerText = null;
        private ImageView? artworkHeader = null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle? savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_service_login, container, false);

            // The base class places each state's fragment inside this container.
            ContainerId = Resource.Id.ServiceLoginContentContainer;
            headerText = view.FindViewById<TextView>(Resource.Id.ServiceHeader);
            artworkHeader = view.FindViewById<ImageView>(Resource.Id.ServiceheaderServiceLogo);

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Runs on every start, including returning to the dialog, and does nothing without a
            // view model or command.
            ViewModel?.CommandCalculateIfWorkRequired?.Execute();
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add("ServiceLogo", () => UpdateServiceLogo());
            propertyChangeHandlers.Add("HeaderText", () => UpdateHeaderText());
            propertyChangeHandlers.Add("ViewModelState", () => UpdateWithCurrentState());
        }

        protected override Fragment CreateFragmentFor(EServiceLoginViewModelState state)
        {
            // Any state not listed, the discard arm, gets a ColouredFragment.
            return state switch
            {
                EServiceLoginViewModelState.Form => new ServiceLoginFormView(),
                EServiceLoginViewModelState.Busy => new ServiceLoginBusyView(),
                EServiceLoginViewModelState.Error => new ServiceLoginErrorView(),
                EServiceLoginViewModelState.OAuth => new ServiceLoginOAuthView(),
                EServiceLoginViewModelState.Disabled => new ServiceLoginDisabledView(),
                EServiceLoginViewModelState.Unsupported => new ServiceLoginUnsupportedView(),
                _ => new ColouredFragment(),
            };
        }

        protected override void SetViewModelForState(EServiceLoginViewModelState state, Fragment fragment, IServiceLoginViewModel viewModel)
        {
            if (state == EServiceLoginViewModelState.OAuth)
            {
                // The OAuth fragment is given the nested OAuth view model rather than the login
                // view model.
                SetViewModelOnFragment<IOAuthLoginViewModel>(fragment, viewModel.OAuthLoginViewModel);
            }
            else
            {
                base.SetViewModelForState(state, fragment, viewModel);
            }
        }

        #region Help methods

        private void UpdateServiceLogo()
        {
            if (artworkHeader != null)
            {
                // The logo value is turned into an image path by the converter before loading.
                artworkHeader.SetNewImagePath(MusicSourceImageValueConverter.Convert(ViewModel.ServiceLogo, true), false);
            }
        }

        private void UpdateHeaderText()
        {
            if (headerText != null)
            {
                headerText.Text = ViewModel.HeaderText;
            }
        }

        private void UpdateWithCurrentState()
        {
            // The child fragment is switched first, then the header's visibility.
            MoveToState(ViewModel.ViewModelState);

            // OAuth hides both logo and header text; every other state, such as Form, shows them.
            var visibility = ViewModel.ViewModelState == EServiceLoginViewModelState.OAuth ? ViewStates.Gone : ViewStates.Visible;
            if (artworkHeader != null)
            {
                artworkHeader.Visibility = visibility;
            }

            if (headerText != null)
            {
                headerText.Visibility = visibility;
            }
        }
        #endregion

        #region IDialogDisplayedContent members
        public string? DialogTitle => ViewModel.PageTitle;
        /// <summary>
        /// The lambda reads ViewModel when invoked, not when fetched, so closing after the view
        /// model is cleared does nothing.
        /// </summary>
        public System.Action OnClose => () => ViewModel?.CommandNavigateBack?.ExecuteIfAble();
        #endregion
    }
}
