/*
 * Consent screen in the update flow: a privacy policy URL, two settable toggles, a command to
 * agree and continue, and a parameterless close command.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Configuration.DeviceUpdates.ViewModels
{
    public interface IUpdateDevicePolicyAcceptanceViewModel : IBravarexViewModel
    {
        string PrivacyPolicyUrl { get; }
        bool AnalyticsEnabled { get; set; }
        bool CrashReportingEnabled { get; set; }

        IMvxCommand CommandAgreeAndContinue { get; }

        IMvxCommand CommandCloseOpenActions { get; }
    }
}
