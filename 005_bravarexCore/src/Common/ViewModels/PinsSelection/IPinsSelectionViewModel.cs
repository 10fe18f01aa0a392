/*
 * Lets the user pick a pin for ItemToPin: the view binds PinCollection, ViewModelState and
 * ErrorMessageText, and CommandPinSelect takes a uint, the same type as DevicePinMax. ShufflePin
 * is settable, and CanShuffle sits beside it as a separate read-only flag.
 */
using System.Collections.ObjectModel;
using bravarex.Core.Pins;
using MvvmCross.Commands;
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.PinsSelection
{
    public interface IPinsSelectionViewModel : IBravarexViewModel
    {
        bool CanPinToDevice { get; }

        uint DevicePinMax { get; }

        ObservableCollection<IPin> PinCollection { get; }

        EPinsSelectionViewModelState ViewModelState { get; }

        string ErrorMessageText { get; }

        IMediaMetadata ItemToPin { get; }

        IMvxCommand CommandCloseOpenActions { get; }

        IMvxCommand<uint> CommandPinSelect { get; }

        string GetReplaceDialogTitle();

        /// <summary>
        /// Only the replace dialog text takes the IPin being replaced; the title and both option
        /// texts take no arguments.
        /// </summary>
        string GetReplaceDialogText(IPin pinToReplace);
        
        bool CanShuffle { get; }

        bool ShufflePin { get; set; }

        string GetCancelDialogOptionText();

        string GetReplaceDialogOptionText();
    }
}
