/*
 * Common base for streaming-service login screens. The parameters carry the service id, and
 * OnInitialized uses it to resolve the service's name, logo and minimum supported firmware. The
 * base holds the form fields, the error and update messages, a screen-state component and commands
 * that dispatch store actions for that service. Logging in moves the screen to Busy, checks the
 * credentials through IBrowseManager, then passes the result to the subclass's valid or invalid
 * handler. Subclasses decide how the screen reacts through CalculateIfWorkRequired and those two
 * handlers. An OAuth child view model is prepared at most once on demand and disposed with this
 * one.
 */
using System;
using System.Threading.Tasks;
using Airable;
using bravarex.Core.Browse.Store;
using bravarex.Core.Common.ViewModels;
using MvvmCross;
using MvvmCross.Commands;

namespace bravarex.Core.Browse.ViewModels
{
    public class ServiceLoginViewModelParams : BravarexViewModelParams, IServiceViewModelParams
    {
        public string ServiceId { get; }

        public ServiceLoginViewModelParams(string sourceHandler, string routeSegment, string serviceId)
            : base(sourceHandler, routeSegment)
        {
            ServiceId = serviceId;
        }
    }

    public abstract class ServiceLoginBaseViewModel : BravarexViewModelBase<ServiceLoginViewModelParams>, IServiceLoginViewModel
    {
        public abstract bool ShowOverwrite { get; }
        protected abstract void OnInvalidCredentials();
        protected abstract void OnValidCredentials();
        protected abstract void CalculateIfWorkRequired();

        readonly OAuthLoginViewModel oauthLoginViewModel;
        protected readonly IViewModelStateComponent<EServiceLoginViewModelState> viewModelState;
        string username;
        string password;
        string headerText;
        string errorMessage;
        string updateMessage;
        bool overwriteLogins;
        bool showErrorMessage;
        bool showUpdateMessage;
        bool oauthPrepped = false;

        public ServiceLoginBaseViewModel()
            : base()
        {
            // Starts in Busy. Every transition calls DidMoveToState, which only raises a change
            // for ViewModelState; the status message it receives is not used.
            viewModelState = new ViewModelStateComponent<EServiceLoginViewModelState>(EServiceLoginViewModelState.Busy, DidMoveToState);

            oauthLoginViewModel = new OAuthLoginViewModel();

            // Login is enabled only when both username and password are non-empty. The Username
            // and Password setters re-raise the check after each edit.
            CommandLogin = new MvxAsyncCommand(OnLogin,
                                             () => { return !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password); });
            // These lambdas read ServiceId when they run, not when they are created, so they use
            // the value set in OnInitialized.
            CommandRetry = new MvxCommand(() => store.Dispatch(new StreamingServiceReloginSelectedRoom(ServiceId)));
            CommandLogout = new MvxCommand(() => store.Dispatch(new StreamingServiceLogout(ServiceId)));
            CommandCancel = new MvxCommand(() => NavigationService.NavigateBack(SourceHandler, RouteSegment));
            CommandCalculateIfWorkRequired = new MvxCommand(CalculateIfWorkRequired);

            PageTitle = textProvider.Text("Settings.MediaEndpoints.ServiceLogin", "Login");
            ShowUpdateMessage = false;
            UpdateMessage = String.Empty;
        }

        public override void OnInitialized()
        {
            // ServiceId is empty until this runs, so the commands and the helpers all depend on
            // initialisation having happened first.
            ServiceId = Parameters.ServiceId;
            ServiceName = StreamingService.StreamingServiceHelpers.GetServiceNameFromId(ServiceId);
            ServiceLogo = StreamingService.StreamingServiceHelpers.GetLogoForServiceId(ServiceId);
            MinSupportedFirmware = StreamingService.StreamingServiceHelpers.GetSupportedFirmwareForServiceId(ServiceId);
        }

        public string ServiceId { get; private set; }
        public string ServiceName { get; private set; }
        public string ServiceLogo { get; private set; }
        public EServiceLoginViewModelState ViewModelState { get { return viewModelState.CurrentState; } }
        public IOAuthLoginViewModel OAuthLoginViewModel { get => oauthLoginViewModel; }

        void DidMoveToState(EServiceLoginViewModelState newState, string statusMessage)
        {
            RaisePropertyChanged(nameof(ViewModelState));
        }

        public string HeaderText
        {
            get { return headerText; }
            protected set { SetProperty(ref headerText, value, nameof(HeaderText)); }
        }

        public bool OverwriteLogins
        {
            get { return overwriteLogins; }
            set { SetProperty(ref overwriteLogins, value, nameof(OverwriteLogins)); }
        }

        public string Username
        {
            get { return username; }
            set
            {
                SetProperty(ref username, value, nameof(Username));
                CommandLogin.RaiseCanExecuteChanged();
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                SetProperty(ref password, value, nameof(Password));
                CommandLogin.RaiseCanExecuteChanged();
            }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            protected set { SetProperty(ref errorMessage, value, nameof(ErrorMessage)); }
        }

        public bool ShowErrorMessage
        {
            get { return showErrorMessage; }
            protected set { SetProperty(ref showErrorMessage, value, nameof(ShowErrorMessage)); }
        }

        public string MinSupportedFirmware { get; private set; }

        public bool ShowUpdateMessage
        {
            get {return showUpdateMessage; }
            protected set { SetProperty(ref showUpdateMessage, value, nameof(ShowUpdateMessage)); }
        }
        
        public string UpdateMessage
        {
            get { return updateMessage; }
            protected set { SetProperty(ref updateMessage, value, nameof(UpdateMessage)); }
        }
        
        public IMvxCommand CommandLogin { get; }
        public IMvxCommand CommandCancel { get; }
        public IMvxCommand CommandRetry { get; }
        public IMvxCommand CommandLogout { get; }
        public IMvxCommand CommandCalculateIfWorkRequired { get; }

        /// <summary>
        /// Each read of the property builds a new command. The command adds the endpoint without
        /// logging in, then navigates back.
        /// </summary>
        public IMvxCommand CommandSkip
        {
            get
            {
                return new MvxCommand(() =>
                {
                    store.Dispatch(new ConfiguredMediaEndpointAdd(ServiceId));
                    NavigationService.NavigateBack(SourceHandler, RouteSegment);
                });
            }
        }
        public bool ShowBackButton { get; protected set; }
        public bool ShowSetupLater { get; protected set; }

        Task<bool> VerifyCredentials(string username, string password)
        {
            // Busy is set before the asynchronous check starts, so the screen shows progress while
            // verification is pending.
            viewModelState.MoveToState(EServiceLoginViewModelState.Busy);
            return Mvx.IoCProvider.Resolve<IBrowseManager>().VerifyStreamingServiceCredentials(ServiceId, username, password);
        }

        protected void InitialiseOAuthVMIfRequired()
        {
            // The flag makes preparation happen once; later calls, for example repeated OAuth
            // states, do nothing.
            if (!oauthPrepped)
            {
                var parameters = new OAuthLoginViewModelParams(SourceHandler, RouteSegment, ServiceId);
                oauthLoginViewModel.Prepare(parameters);
                oauthPrepped = true;
            }
        }

        async Task OnLogin()
        {
            // ConfigureAwait(false) means the valid or invalid handler may run off the calling
            // context.
            var result = await VerifyCredentials(Username, Password).ConfigureAwait(false);

            if (result)
            { // Active login session created
                OnValidCredentials();
            }
            else
            {
                OnInvalidCredentials();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The child view model is created in the constructor and owned by this instance,
                // so it is disposed here only on an explicit Dispose.
                oauthLoginViewModel.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
