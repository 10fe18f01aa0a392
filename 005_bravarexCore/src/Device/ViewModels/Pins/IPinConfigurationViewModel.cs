/*
 * Pin editing page built on ISelectionViewModel of IPin. PinCollection holds the pins and
 * SelectedItems the chosen ones. NumberToDelete and NumberToShuffle are counts for the two bulk
 * commands, which take no parameter and so rely on the current selection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MvvmCross.Commands;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Pins;

namespace bravarex.Core.Device.ViewModels.Pins
{
    public interface IPinConfigurationViewModel : ISelectionViewModel<IPin>
    {
        string PageTitle { get; }

        uint DevicePinMax { get; }

        uint DevicePinCount { get; }

        string ErrorMessageText { get; }

        EPinConfigurationViewModelState ViewModelState { get; }

        int NumberToDelete { get; }

        int NumberToShuffle { get; }

        ObservableCollection<IPin> PinCollection { get; }

        IMvxCommand CommandCloseOpenActions { get; }

        IEnumerable<IPin> SelectedItems { get; }

        IMvxCommand CommandDeleteSelected { get; }

        IMvxCommand CommandToggleShuffleSelected { get; }

        /// <summary>
        /// CommandSwap takes a named tuple of two pins, so a single call carries both sides of a
        /// reorder.
        /// </summary>
        IMvxCommand<(IPin pin1, IPin pin2)> CommandSwap { get; }
    }
}
