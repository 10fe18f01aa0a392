/*
 * Immutable snapshot of a room's grouping and streaming flags, its listener count and the id of
 * its sender room. It comes with a comparer that treats two snapshots as equal when all seven
 * values match, so a freshly built snapshot with the same values counts as unchanged.
 */
using System.Collections.Generic;
using bravarex.Core.SelectedRoom.Models;

namespace bravarex.Core.SelectedRoom.Store
{
    public class RoomGroupingStateComparer : IEqualityComparer<RoomGroupingState>
    {
        /// <summary>
        /// Null-conditional access turns each side into a nullable value, so two null states are
        /// equal. A null and a non-null state always differ, because a null bool? never equals a
        /// real bool.
        /// </summary>
        public bool Equals(RoomGroupingState x, RoomGroupingState y)
        {
            return (x?.IsGroupedStream == y?.IsGroupedStream &&
                x?.IsGroupMaster == y?.IsGroupMaster &&
                x?.IsStaticZone == y?.IsStaticZone &&
                x?.IsStream == y?.IsStream &&
                x?.IsZoneOfGroupedStream == y?.IsZoneOfGroupedStream &&
                x?.NumberOfListeners == y?.NumberOfListeners &&
                x?.SenderRoomId == y?.SenderRoomId);
        }

        /// <summary>
        /// Only SenderRoomId feeds the hash, which keeps it consistent with Equals. Both obj and
        /// its SenderRoomId must be non-null.
        /// </summary>
        public int GetHashCode(RoomGroupingState obj)
        {
            return obj.SenderRoomId.GetHashCode();
        }
    }

    public class RoomGroupingState
    {
        /// <summary>
        /// Defaults leave SenderRoomId empty rather than null, so GetHashCode works on
        /// default-built instances.
        /// </summary>
        public RoomGroupingState()
        {
            IsStream = false;
            IsGroupedStream = false;
            IsZoneOfGroupedStream = false;
            IsGroupMaster = false;
            NumberOfListeners = 0;
            SenderRoomId = string.Empty;
            IsStaticZone = false;
        }

        public RoomGroupingState(bool isStream, bool isGroupedStream, bool isZoneOfGroupedStream, bool isGroupMaster, uint numberOfListeners, string senderRoomId, bool isStaticZone)
        {
            IsStream = isStream;
            IsGroupedStream = isGroupedStream;
            IsZoneOfGroupedStream = isZoneOfGroupedStream;
            IsGroupMaster = isGroupMaster;
            NumberOfListeners = numberOfListeners;
            SenderRoomId = senderRoomId;
            IsStaticZone = isStaticZone;
        }

        public bool IsStream { get; }
        public bool IsGroupedStream { get; }
        public bool IsZoneOfGroupedStream { get; }
        public bool IsGroupMaster { get; }
        public uint NumberOfListeners { get; }
        public string SenderRoomId { get; }
        public bool IsStaticZone { get; }
    }
}
