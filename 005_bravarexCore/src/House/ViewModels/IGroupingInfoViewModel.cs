/*
 * Read-only grouping facts for a room: flags, a listener count and the sender's room id.
 * IVolumeControllerViewModel, IRoomInfoViewModel and IRoomViewModel all extend it.
 */
using System.ComponentModel;

namespace bravarex.Core.House.ViewModels
{
    public interface IGroupingInfoViewModel : INotifyPropertyChanged
    {
        string RoomId { get; }

        string RoomName { get; }

        uint NumberOfListeners { get; }
        
        bool IsStream { get; }

        bool IsGroupMaster { get; }

        bool IsGroupedStream { get; }
        
        string SenderRoomId { get; }

        bool IsStaticZone { get; }

        bool IsZoneOfGroupedStream { get; }
    }
}
