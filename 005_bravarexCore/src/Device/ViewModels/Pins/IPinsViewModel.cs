/*
 * Read-only pins display: an observable collection with a pin count and a state, CommandPlayPin
 * taking the IPin to play, and a parameterless CommandReportIssue. Unlike the configuration model,
 * it has no selection or edit members.
 */
using System.Collections.ObjectModel;
using bravarex.Core.Pins;
using MvvmCross.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Device.ViewModels.Pins
{
    public interface IPinsViewModel : IMvxViewModel, IMvxNotifyPropertyChanged 
    {
        string ErrorMessageText { get; }

        EPinsViewModelState ViewModelState { get; }

        uint DevicePinCount { get; }

        ObservableCollection<IPin> PinCollection { get; }

        IMvxCommand CommandReportIssue { get; }

        IMvxCommand<IPin> CommandPlayPin { get; }
    }
}
