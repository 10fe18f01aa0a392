/*
 * Privacy screen: the policy text and URL, crash-report and analytics opt-in flags with a toggle
 * command for each, and a command to view the policy.
 */
using System;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.Settings.Privacy.ViewModels
{
    public interface IPrivacyViewModel : IBravarexViewModel, IMvxViewModel
    {
        String PrivacyPolicyText { get; }

        String PrivacyPolicyUrl { get; }

        bool SendCrashReports { get; }

        bool SendAnalytics { get; }

        IMvxCommand CommandToggleSendCrashReports { get; }

        IMvxCommand CommandToggleSendAnalytics { get; }

        IMvxCommand CommandViewPolicy { get; }

        /// <summary>
        /// Injects the callback used to show the policy. It is set from outside rather than exposed
        /// as a property.
        /// </summary>
        void SetPrivacyPolicyWebViewInvoker(IPrivacyPolicyWebViewInvoker invoker);
    }
}
