/*
 * Describes a screen with a forced-crash command, an endpoint toggle with a flag reporting which
 * endpoint is in use, and access to the last crash report data.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;


using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Settings.Account.ViewModels
{
    public interface IZendaNorViewModel : IBravarexViewModel, IMvxViewModel, IMvxNotifyPropertyChanged
    {
        IMvxCommand CommandForceCrash { get; }

        bool UsingDraneNiaEndpoint { get; }

        IMvxCommand CommandToggleSysEndpoint { get; }

        string GetLastCrashReportData();
    }
}
