/*
 * Login screen for a streaming service on the selected room, driven by the store.
 * CalculateIfWorkRequired subscribes to this service's entry in the browse state. Each change of
 * that entry is turned into a header, a screen state, an error message and form values. A
 * credential check that passes dispatches the room login action. A check that fails dispatches a
 * UPLogin status carrying an invalid-login message, which comes back through the same
 * subscription. The screen shows a back button, offers no setup-later option and never shows the
 * overwrite choice.
 */
using System;
using System.Reactive.Linq;
using bravarex.Core.Browse.Store;
using bravarex.Core.Common.ViewModels;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using meldaTo;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{

    public class ServiceLoginSelectedRoomViewModel : ServiceLoginBaseViewModel
    {
        const bool kShowBack = true;
        const bool kShowSetupLater = false;
        IDisposable storeSubscription;

        /// <summary>
        /// Holds the last login method reported by the store, starting at None. It is sent back
        /// with the invalid-login status so that value is kept in the state.
        /// </summary>
        private StreamingService.EPreferredLoginMethod preferredLoginMethod;

        public override bool ShowOverwrite { get { return false; } }

        public ServiceLoginSelectedRoomViewModel()
        {
            ShowBackButton = kShowBack;
            ShowSetupLater = kShowSetupLater;
            preferredLoginMethod = StreamingService.EPreferredLoginMethod.None;
        }

        /// <summary>
        /// Each call disposes the previous subscription before replacing the subscription field,
        /// so only the latest subscription stays attached until Dispose.
        /// </summary>
        protected override void CalculateIfWorkRequired()
        {
            storeSubscription?.Dispose();
            // Projects the state to this service's entry, or to null when it is absent.
            // DistinctUntilChanged then compares that projection, so changes to other services do
            // not reach the handler.
            storeSubscription = store.DistinctUntilChanged(state => state.Browse.StreamingServiceState.ContainsKey(ServiceId)
                                                                ? state.Browse.StreamingServiceState[ServiceId]
                                                                : null)
                                     .Subscribe(state =>
            {
                // The projection can be null when the entry is missing, so the key is checked
                // again before indexing.
                if (state.Browse.StreamingServiceState.ContainsKey(ServiceId))
                {
                    try
                    {
                        // Exceptions are logged here so one bad update does not reach the
                        // observable's error path.
                        UpdateViewModel(state.Browse.StreamingServiceState[ServiceId]);
                    }
                    catch (Exception storeException)
                    {
                        Mvx.IoCProvider.Resolve<ILog>().With("ServiceLoginViewModel", "UpdateViewModel").Write("Store subscription failed.", storeException);
                    }
                }
            });

        }

        protected override void OnValidCredentials()
        {
            // The credentials have already passed verification; the same username and password are
            // sent with the login action.
            store.Dispatch(new StreamingServiceLoginSelectedRoom(ServiceId, Username, Password));
        }

        protected override void OnInvalidCredentials()
        {
            // A failed check is turned into a UPLogin status with a localised message. The
            // subscription then shows the form with that error.
            store.Dispatch(new SetStreamingServiceStatus(ServiceId, StreamingService.EStreamingServiceState.UPLogin, Username, new StreamingService.DefaultStreamingServiceStatusLocalisation(textProvider).InvalidLogin(), preferredLoginMethod));
        }

        /// <summary>
        /// Maps the service state to a header and a screen state. Available is handled on its own,
        /// by adding the service and leaving.
        /// </summary>
        void UpdateViewModel(bravarex.Core.Browse.Store.StreamingServiceState state)
        {
            var serviceState = state.ServiceState;

            // Service states that match none of the branches below leave the header and screen
            // state unchanged, but still update the message, the username and the login command.
            if (serviceState != StreamingService.EStreamingServiceState.Available)
            {
                if (serviceState == StreamingService.EStreamingServiceState.Busy)
                {
                    HeaderText = textProvider.Text("Service.Header.Busy", "Please Wait");
                    viewModelState.MoveToState(EServiceLoginViewModelState.Busy);
                }
                else if (serviceState == StreamingService.EStreamingServiceState.Unsupported)
                {
                    HeaderText = textProvider.Text("Service.Header.Unsupported", "Unsupported");
                    viewModelState.MoveToState(EServiceLoginViewModelState.Unsupported);
                }
                else if (serviceState == StreamingService.EStreamingServiceState.Disabled)
                {
                    HeaderText = textProvider.Text("Service.Header.Disabled", "Disabled");
                    viewModelState.MoveToState(EServiceLoginViewModelState.Disabled);
                }
                else if (serviceState == StreamingService.EStreamingServiceState.UPLoginError || serviceState == StreamingService.EStreamingServiceState.OAuthLoginError)
                {
                    HeaderText = textProvider.Text("Service.Header.Error", "Login Error");
                    viewModelState.MoveToState(EServiceLoginViewModelState.Error);
                }
                else if (serviceState == StreamingService.EStreamingServiceState.UPLogin)
                {
                    HeaderText = textProvider.Text("Service.Header.Login", "Login");
                    viewModelState.MoveToState(EServiceLoginViewModelState.Form);
                }
                else if (serviceState == StreamingService.EStreamingServiceState.OAuthLogin)
                {
                    InitialiseOAuthVMIfRequired();
                    HeaderText = textProvider.Text("Service.Header.Login", "Login");
                    viewModelState.MoveToState(EServiceLoginViewModelState.OAuth);
                }

                ErrorMessage = state.StatusMessage;
                // The message is shown only on the UPLogin and OAuthLogin form screens. For
                // example, an invalid login becomes UPLogin with the localised message, which the
                // form then displays. The error states use the Error screen instead.
                ShowErrorMessage = serviceState == StreamingService.EStreamingServiceState.UPLogin || serviceState == StreamingService.EStreamingServiceState.OAuthLogin;

                // Assigning only on a difference avoids a redundant property change and a
                // redundant can-execute raise from the setter.
                if (Username != state.Username)
                {
                    Username = state.Username;
                }

                // clear password on errors
                if (serviceState == StreamingService.EStreamingServiceState.UPLogin || serviceState == StreamingService.EStreamingServiceState.UPLoginError)
                {
                    // With the password cleared, CommandLogin stays disabled until the user types
                    // a password again.
                    Password = string.Empty;
                }
                preferredLoginMethod = state.PreferredLoginMethod;
                CommandLogin.RaiseCanExecuteChanged();
            }
            else
            {
                // Available means the login succeeded, so the endpoint is added and the page
                // closes. Any later Available state would do this again.
                AddServiceAndClose();
            }
        }

        void AddServiceAndClose()
        {
            store.Dispatch(new ConfiguredMediaEndpointAdd(ServiceId));
            NavigationService.NavigateBack(SourceHandler, RouteSegment);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Setting the field to null after disposal stops any later store change from
                // reaching UpdateViewModel.
                storeSubscription?.Dispose();
                storeSubscription = null;
            }

            base.Dispose(disposing);
        }
    }
}
