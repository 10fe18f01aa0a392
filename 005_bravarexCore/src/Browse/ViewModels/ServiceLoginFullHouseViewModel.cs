/*
 * Logging in to a service for the whole house runs in two stages. Once the service id is known,
 * CalculateIfWorkRequired awaits the browse manager to choose the Unsupported, OAuth, Form or
 * Error state, showing Busy while it waits. Form credentials come back through OnValidCredentials
 * or OnInvalidCredentials. An OAuth login instead waits on a store subscription for the service to
 * become Available. Both successful paths end in AddServiceAndClose, which adds the endpoint and
 * navigates back.
 */
using System;
using System.Reactive.Linq;
using bravarex.Core.Browse.Store;
using MvvmCross;
using meldaTo;

namespace bravarex.Core.Browse.ViewModels
{
    /// <summary>
    /// Login screen for a service across every room of the house. It asks the rooms whether the
    /// service can be logged in to, and how, and closes once the login is handed on.
    /// </summary>
    public class ServiceLoginFullHouseViewModel : ServiceLoginBaseViewModel
    {
        /// <summary>
        /// This is fixed at construction and returned by ShowOverwrite.
        /// </summary>
        private readonly bool showOverwrite;
        private IDisposable storeSubscription;

        public ServiceLoginFullHouseViewModel(bool showOverwrite)
        {
            this.showOverwrite = showOverwrite;
            ShowBackButton = true;
            ShowSetupLater = true;
        }

        public override bool ShowOverwrite => showOverwrite;

        /// <summary>
        /// Unsupported when no room can log in; OAuth when any room supports it, else the form.
        /// An OAuth login is done once the selected room reports the service installed.
        /// </summary>
        protected override async void CalculateIfWorkRequired()
        {
            // Busy is set before any await, so the view is not left in an earlier state while the
            // rooms are queried.
            viewModelState.MoveToState(EServiceLoginViewModelState.Busy);
            var browseManager = Mvx.IoCProvider.Resolve<IBrowseManager>();
            // An exception from either query lands in the catch below. This matters because the
            // method is async void, and an uncaught exception would not reach any caller.
            try
            {
                // The Unsupported state returns early, so no OAuth subscription is created.
                if (!await browseManager.AnyDeviceCanLoginToService(ServiceId))
                {
                    HeaderText = textProvider.Text("Service.Header.Unsupported", "Unsupported");
                    viewModelState.MoveToState(EServiceLoginViewModelState.Unsupported);
                    return;
                }

                HeaderText = textProvider.Text("Service.Header.Login", "Login");
                if (await browseManager.AnyDeviceSupportsOAuth(ServiceId))
                {
                    InitialiseOAuthVMIfRequired();
                    // Any earlier subscription is disposed first, so repeated calls never leave
                    // two subscriptions that would each add the service and navigate back.
                    storeSubscription?.Dispose();
                    // A service missing from the map, or with a null state, maps to null. Only a
                    // change into Available passes the filter, so null to Available fires once,
                    // and repeated Available values do not fire again.
                    storeSubscription = store.Select(state => state.Browse.StreamingServiceState.TryGetValue(ServiceId, out var serviceState) ? serviceState?.ServiceState : null)
                                             .DistinctUntilChanged()
                                             .Where(serviceState => serviceState == StreamingService.EStreamingServiceState.Available)
                                             .Subscribe(_ => AddServiceAndClose());
                    viewModelState.MoveToState(EServiceLoginViewModelState.OAuth);
                }
                else
                {
                    viewModelState.MoveToState(EServiceLoginViewModelState.Form);
                }
            }
            catch (Exception e)
            {
                log.With(nameof(ServiceLoginFullHouseViewModel), nameof(CalculateIfWorkRequired)).Write("Failed", e);
                HeaderText = textProvider.Text("Service.Header.Error", "Login Error");
                viewModelState.MoveToState(EServiceLoginViewModelState.Error);
            }
        }

        protected override void OnValidCredentials()
        {
            // The login is dispatched with the overwrite choice, and the screen closes at once
            // without waiting for a result.
            store.Dispatch(new StreamingServiceLoginFullHouse(ServiceId, Username, Password, OverwriteLogins));
            AddServiceAndClose();
        }

        protected override void OnInvalidCredentials()
        {
            ErrorMessage = new StreamingService.DefaultStreamingServiceStatusLocalisation(textProvider).InvalidLogin();
            ShowErrorMessage = true;
            // The password is cleared and the form shown again, while the username is kept.
            Password = string.Empty;
            viewModelState.MoveToState(EServiceLoginViewModelState.Form);
        }

        private void AddServiceAndClose()
        {
            // The service is added to the configured endpoints before leaving, so Browse lists it
            // on return.
            store.Dispatch(new ConfiguredMediaEndpointAdd(ServiceId));
            NavigationService.NavigateBack(SourceHandler, RouteSegment);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                storeSubscription?.Dispose();
                // Setting the field to null means a later disposal or recalculation does not
                // dispose the same subscription twice.
                storeSubscription = null;
            }

            base.Dispose(disposing);
        }
    }
}
