/*
 * An observable collection of recoverable devices for binding, plus one AnyDeviceUpdating flag for
 * the whole page.
 */
using bravarex.Core.Common.ViewModels;
using System.Collections.ObjectModel;

namespace bravarex.Core.House.ViewModels
{
    public interface IDeviceRecoveryViewModel : IBravarexViewModel
    {
        ObservableCollection<IRecoverableDeviceViewModel> DevicesInFallbackObservableCollection { get; }
        
        bool AnyDeviceUpdating { get; }
    }
}
