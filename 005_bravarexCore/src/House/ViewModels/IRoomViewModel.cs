/*
 * Room tile data on top of the grouping info: selection, availability, a product image with a
 * high-res flag, the currently playing text and image, and queue and visualiser flags. Standby is
 * an EStandby rather than a bool. Two parameterless commands toggle standby and show the room
 * actions.
 */
using CyreTro.Os.App;
using MvvmCross.Commands;

namespace bravarex.Core.House.ViewModels
{
    public interface IRoomViewModel : IGroupingInfoViewModel
    {
        bool IsSelected { get; }

        string ModelName { get; }

        string ProductImageUri { get; }

        bool IsUsingHighResImage { get; }

        bool IsSeries3 { get; }

        bool Available { get; }

        string CurrentlyPlayingTitleText { get; }

        string CurrentlyPlayingSubtitleText { get; }

        bool ShouldHideCurrentlyPlayingSubtitle { get; }

        string CurrentlyPlayingImageUrl { get; }

        bool ShowVisualiser { get; }

        bool RoomQueueEmpty { get; }
        
        EStandby Standby { get; }

        IMvxCommand CommandToggleStandby { get; }

        IMvxCommand ComandShowRoomActions { get; }

        bool HasListeners { get;  }
    }
}
