/*
 * Declares what a device-recovery view binds to: read-only display text and flags, a settable
 * DeviceState and a recover command, with changes reported through INotifyPropertyChanged.
 */
using Core.Common.Configuration.DeviceUpdates.Store;
using MvvmCross.Commands;
using System.ComponentModel;

namespace bravarex.Core.House.ViewModels
{
    public interface IRecoverableDeviceViewModel : INotifyPropertyChanged
    {
        string RoomName { get; }

        string ModelName { get; }

        string ProductId { get; }

        string UpdateMessage { get; }

        public IMvxCommand CommandRecoverDevice { get; }

        DeviceState State { get; set; }

        string ButtonText { get;  }

        bool IsRecovering { get; }

        bool IsExecutorRunning { get; }
    }
}
