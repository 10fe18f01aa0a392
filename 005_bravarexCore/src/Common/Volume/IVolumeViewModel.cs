/*
 * Holds an observable list of volume controllers with one of them selected.
 * SelectVolumeControllerCommand takes the controller to select as its parameter.
 * HasOnlyOneVolumeController and IsAvailable are separate read-only flags for the view.
 */
using System.Collections.ObjectModel;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Common.Volume
{
    public interface IVolumeViewModel : IBravarexViewModel
    {
        bool IsAvailable { get; }
        
        bool IsPresentedFullScreen { get; }

        ObservableCollection<IVolumeControllerViewModel> VolumeControllers { get; }

        bool HasOnlyOneVolumeController { get; }

        IVolumeControllerViewModel SelectedVolumeController { get; }

        IMvxCommand<IVolumeControllerViewModel> SelectVolumeControllerCommand { get; }
    }
}
