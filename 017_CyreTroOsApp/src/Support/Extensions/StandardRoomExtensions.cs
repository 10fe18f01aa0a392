/*
 * Answers questions about how a room streams to, or groups with, other rooms. The room's
 * StaticZoneReceivers, ZoneReceiver and ZoneSender links are read through null-conditional chains,
 * so most checks give false, null or empty when a link is missing. The grouping checks build on
 * each other: IsGroupedStream combines IsStreamGroupMaster, IsStream and HasSender.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App.Support.Extensions
{
    public static class StandardRoomExtensions
    {
        /// <summary>
        /// Compares rooms by Id alone so that Except can remove the room's own static zones from
        /// its listeners.
        /// </summary>
        private class StandardRoomComparer : IEqualityComparer<IStandardRoom>
        {
            public bool Equals(IStandardRoom x, IStandardRoom y)
            {
                return x.Id == y.Id;
            }

            public int GetHashCode(IStandardRoom obj)
            {
                // A constant hash agrees with Id-based Equals, because equal rooms always share a
                // hash. Except then compares every pair by Id.
                return 0;
            }
        }

        public static bool IsStream(this IStandardRoom room)
        {
            // A null receiver collection makes the comparison null > 0, which is false.
            return room.StaticZoneReceivers?.Values?.Count() > 0;
        }

        public static bool IsSingleZoneStream(this IStandardRoom room)
        {
            return room.StaticZoneReceivers?.Values?.Count() == 1;
        }

        public static bool IsStaticZone(this IStandardRoom room)
        {
            return room.ZoneReceiver?.Value?.IsStatic == true;
        }

        public static IStandardRoom SenderRoom(this IStandardRoom room)
        {
            return room.ZoneReceiver?.Value?.ZoneSender?.Room;
        }

        public static bool HasSender(this IStandardRoom room)
        {
            return room.SenderRoom() != null;
        }

        public static bool IsStreamGroupMaster(this IStandardRoom room)
        {
            // True only for a stream whose sender has at least one listener that is not a static
            // zone.
            return room.IsStream() && (room.ZoneSender?.Value?.Listeners?.Values?.Any(l => !l.IsStaticZone()) == true);
        }

        /// <summary>
        /// Checks if the room is group master
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public static bool IsGroupMaster(this IStandardRoom room)
        {
            // Listeners left after removing the room's own static zones mean the room is grouped
            // with others. A null StaticZoneReceivers counts as having no static zones.
            return room.ZoneSender?.Value?
                .Listeners?.Values?.Except(room.StaticZoneReceivers?.Values ?? Enumerable.Empty<IStandardRoom>(), new StandardRoomComparer())?.Any() == true;
        }

        /// <summary>
        /// Checks if it is not just stream but also either grouped or a group master itself
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public static bool IsGroupedStream(this IStandardRoom room)
        {
            return room.IsStreamGroupMaster() || (room.IsStream() && room.HasSender());
        }

        public static bool IsZoneOfGroupedStream(this IStandardRoom room)
        {
            var sender = room.ZoneSender;
            // The room counts only if it is itself a static zone and the room behind its
            // ZoneSender is a grouped stream.
            var isGroupedStream = sender != null && sender.Value.Room.IsGroupedStream();
            return isGroupedStream && room.IsStaticZone();
        }

        public static int NumberOfListeners(this IStandardRoom room)
        {
            // There are no null checks here: ZoneSender, its Value and Listeners must be set.
            return room.ZoneSender.Value.Listeners.Values.Count();
        }

        public static int NumberOfNonStreamListeners(this IStandardRoom room)
        {
            return room.ZoneSender.Value.Listeners.Values.Where(l => !l.IsStream()).Count();
        }

        public static string SenderRoomId(this IStandardRoom room)
        {
            // Returns an empty string instead of null when any link in the chain is missing.
            return room.ZoneReceiver?.Value?.ZoneSender?.Room?.Id ?? string.Empty;
        }

        public static IEnumerable<IStandardRoom> StreamZones(this IStandardRoom room)
        {
            // Can return null when the room has no receiver collection.
            return room.StaticZoneReceivers?.Values;
        }

    }
}
