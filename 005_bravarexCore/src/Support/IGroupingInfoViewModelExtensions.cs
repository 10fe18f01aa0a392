/*
 * Orders room view models for display: rooms given for the start come first in the order given,
 * then the rest, sorted by master flag, grouped-stream flag, non-static before static and name,
 * and bucketed so rooms sharing a key stay together. Rooms given for the start are not removed
 * from rooms.
 */
using System.Collections.Generic;
using System.Linq;
using bravarex.Core.House.ViewModels;

namespace bravarex.Core.Support
{
    public static class IGroupingInfoViewModelExtensions
    {
        public static IList<IGroupingInfoViewModel> SortRooms(this IEnumerable<IGroupingInfoViewModel> rooms,
            IGroupingInfoViewModel roomToInsertAtStart)
        {
            return SortRooms(rooms, new[] {roomToInsertAtStart});
        }

        public static IList<IGroupingInfoViewModel> SortRooms(this IEnumerable<IGroupingInfoViewModel> rooms,
            IEnumerable<IGroupingInfoViewModel> roomsToInsertAtStart = null)
        {
            // GroupBy keeps groups in order of each key's first appearance and keeps sorted order
            // within a group. Example: master A with RoomId 1, room B with RoomId 2, static zone Z
            // with SenderRoomId 1 sort as A, B, Z but come out as A, Z, B.
            var sortedRoomsBeforeAdding = rooms.OrderByDescending(x => x.IsGroupMaster)
                .ThenByDescending(x => x.IsGroupedStream)
                .ThenByDescending(x => !x.IsStaticZone)
                .ThenBy(x => x.RoomName)
                .GroupBy(l => !l.IsStaticZone ? l.RoomId : l.SenderRoomId);

            var sortedRooms = new List<IGroupingInfoViewModel>();

            // A null list adds nothing; the single-room overload always passes an array, so a null
            // room there becomes a null entry.
            if (roomsToInsertAtStart != null)
            {
                foreach (var room in roomsToInsertAtStart)
                {
                    sortedRooms.Add(room);
                }
            }

            foreach (var group in sortedRoomsBeforeAdding)
            {
                foreach (var room in group)
                {
                    sortedRooms.Add(room);
                }
            }

            return sortedRooms.ToList();
        }
    }
}
