/*
 * Volume controls for one room, combining grouping info, an MvvmCross view model and IDisposable,
 * so whoever creates one also disposes it. Volume and VolumeLimit are uint and cannot go negative.
 * Changes go through the increment, decrement and mute commands, since none of the volume
 * properties has a setter.
 */
using System;
using System.ComponentModel;
using bravarex.Core.House.ViewModels;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.Common.Volume
{
    public interface IVolumeControllerViewModel : IGroupingInfoViewModel, INotifyPropertyChanged, IMvxViewModel, IDisposable
    {
        string ControllerText { get; }
        
        bool IsMaster { get; }
        
        bool IsListener { get; }

        bool IsSelectedRoom { get; }

        /// <summary>
        /// IsSelectedVolumeController is the only settable property on this interface.
        /// </summary>
        bool IsSelectedVolumeController { get; set; }

        bool Mute { get; }

        uint Volume { get; }

        bool InStandby { get; }

        bool HasVolume { get; }

        uint VolumeLimit { get; }

        string VolumeText { get; }

        IMvxCommand CommandRoomVolumeInc { get; }

        IMvxCommand CommandRoomVolumeDec { get; }
        
        IMvxCommand CommandRoomVolumeMute { get; }
    }
}
