/*
 * One device row in the update list: identity and image strings, availability, the new firmware
 * version and a read-only list of ExaktUpdate, and a ViewModelState alongside the raw WorkerStatus
 * and CheckStatus. Progress is exposed only as a preformatted string, and changes reach the view
 * through INotifyPropertyChanged.
 */
using Core.Common.Configuration.DeviceUpdates.Store;
using teldaBex.DeviceUpdates;
using MvvmCross.Commands;
using System.Collections.Generic;
using System.ComponentModel;

namespace bravarex.Core.Configuration.DeviceUpdates.ViewModels
{
    public interface IUpdatableDeviceViewModel : INotifyPropertyChanged
    {
        string MacAddress { get; }

        string ProductId { get; }

        string RoomName { get; }

        string DeviceName { get; }

        string ModelName { get; }

        string ProductImage { get; }

        bool IsDeviceAvailable { get; }

        string NewFirmwareVersion { get; }

        EUpdatableDeviceViewModelState ViewModelState { get; }
        
        IReadOnlyList<ExaktUpdate> ExaktUpdates { get; }

        string ExaktUpdatesTitle { get; }
        
        string UpdateProgressPercentageString { get; }

        /// <summary>
        /// CommandInitiateUpdate takes an IUpdatableDeviceViewModel as its parameter, the same type
        /// as the parent's CommandUpdateDevice.
        /// </summary>
        IMvxCommand<IUpdatableDeviceViewModel> CommandInitiateUpdate { get; }

        EUpdateWorkerStatus WorkerStatus  { get; }
        
        EUpdateCheckStatus CheckStatus { get; }
    }
}
