using System;
using System.Threading.Tasks;
using bravarex.Core.Common.ViewModels;
using MvvmCross;
using MvvmCross.Commands;
using StreamingService;

namespace bravarex.Core.Browse.ViewModels
{
    public class OAuthLoginViewModelParams : BravarexViewModelParams
    {
        public OAuthLoginViewModelParams(string sourceHandler, string routeSegment, string serviceId)
            : base(sourceHandler, routeSegment)
        {
            ServiceId = serviceId;
        }

        public string ServiceId { get; }
    }

    /// <summary>
    /// Web sign-in to one streaming service: the login page comes from the service and each page
    /// the browser is sent to is offered back to it until it accepts the redirect.
    /// </summary>
    public class OAuthLoginViewModel : BravarexViewModelBase<OAuthLoginViewModelParams>, IOAuthLoginViewModel
    {
        private string loginTitle;

        public OAuthLoginViewModel()
        {
            CommandCancel = new MvxCommand(() => NavigationService.NavigateBack(SourceHandler, RouteSegment));
        }

        public string LoginTitle
        {
            get => loginTitle;
            private set => SetProperty(ref loginTitle, value);
        }

        public string ServiceId => Parameters?.ServiceId;

        public IMvxCommand CommandCancel { get; }

        public override void OnInitialized()
        {
            LoginTitle = StreamingServiceHelpers.GetServiceNameFromId(ServiceId);
        }

        public Task<string> GetLoginUrl()
        {
            return Mvx.IoCProvider.Resolve<IBrowseManager>().GetOAuthLoginUriFor(ServiceId);
        }

        public bool Finish(Uri url)
        {
            return Mvx.IoCProvider.Resolve<IBrowseManager>().TryParseRedirectUriFor(ServiceId, url);
        }
    }
}
