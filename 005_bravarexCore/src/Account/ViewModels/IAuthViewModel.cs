/*
 * Binding surface for an authentication screen: login and privacy policy URLs, redirect handling,
 * success, retry and close commands, and an optional error message.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Privacy.ViewModels;
using MvvmCross.Commands;
using System;

namespace bravarex.Core.Account.ViewModels
{
    public interface IAuthViewModel : IBravarexViewModel
    {
        string LoginUrl { get; }

        string PrivacyPolicyUrl { get; }

        /// <summary>
        /// Typed on Uri, so the view passes each redirect address it observes to this command.
        /// </summary>
        MvxCommand<Uri> CommandRedirected { get; }

        IMvxCommand CommandSuccess { get; }

        IMvxCommand CommandRetry { get; }

        IMvxCommand CommandCloseActions { get; }

        IMvxCommand CommandViewPrivacyPolicy { get; }

        string MessageHeader { get; }

        string MessageBody { get; }

        /// <summary>
        /// The view supplies its web view opener through this call, so the privacy policy command
        /// has something to open.
        /// </summary>
        void SetPrivacyPolicyWebViewInvoker(IPrivacyPolicyWebViewInvoker invoker);

        bool IsPresentedFromMainView { get; }

        bool HasError { get; }
    }
}
