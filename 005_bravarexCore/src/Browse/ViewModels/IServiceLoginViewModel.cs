/*
 * Declares a login screen for one service. It has credential fields, display flags for optional
 * buttons and messages, a state value with an error message, a child view model for OAuth, and
 * commands for login, retry, logout, cancel and skip. Username, Password and OverwriteLogins are
 * the only settable members, so the view writes user input back only through those three.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
    public interface IServiceLoginViewModel : IBravarexViewModel
    {
        string ServiceId { get; }

        string ServiceName { get; }

        string ServiceLogo { get; }

        string HeaderText { get; }

        bool ShowOverwrite { get; }

        bool OverwriteLogins { get; set; }

        bool ShowUpdateMessage { get; }

        string UpdateMessage { get; }

        bool ShowBackButton { get; }

        bool ShowSetupLater { get; }

        string Username { get; set; }

        string Password { get; set; }

        EServiceLoginViewModelState ViewModelState { get; }

        string ErrorMessage { get; }

        bool ShowErrorMessage { get; }

        string MinSupportedFirmware { get; }

        IOAuthLoginViewModel OAuthLoginViewModel { get;  }

        IMvxCommand CommandLogin { get; }

        IMvxCommand CommandRetry { get; }

        IMvxCommand CommandLogout { get; }

        IMvxCommand CommandCancel { get; }

        IMvxCommand CommandSkip { get; }

        IMvxCommand CommandCalculateIfWorkRequired { get; }

        /// <summary>
        /// Typed to the concrete ServiceLoginViewModelParams class rather than to an interface, so
        /// callers must build that class.
        /// </summary>
        void Prepare(ServiceLoginViewModelParams param);
    }

}
