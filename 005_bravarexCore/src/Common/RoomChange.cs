/*
 * Describes one change to a set of rooms as an immutable value: the room, its id, the kind of
 * change and, for Add and Remove, a position. The constructor is private, so values are built only
 * through the four static factories.
 */
using System;
using CyreTro.Os.App;

namespace bravarex.Core.Common
{
    enum ERoomChangeType
    {
        Discovered,
        Undiscovered,
        Add,
        Remove
    }

    struct RoomChange
    {
        /// <summary>
        /// Index recorded by the discovery factories, which take no position; it equals
        /// UInt32.MaxValue.
        /// </summary>
        const uint kNoIndex = 0xffffffff;

        private RoomChange(String aRoomId, UInt32 aIndex, ERoomChangeType aType, IStandardRoom aRoom)
        {
            RoomId = aRoomId;
            Index = aIndex;
            ChangeType = aType;
            Room = aRoom;
        }

        public UInt32 Index { get; }
        public String RoomId { get; }
        public ERoomChangeType ChangeType { get; }
        public IStandardRoom Room { get; }

        public static RoomChange WhenRoomDiscovered(String aRoomId, IStandardRoom aRoom)
        {
            return new RoomChange(aRoomId, kNoIndex, ERoomChangeType.Discovered, aRoom);
        }

        public static RoomChange WhenRoomUndiscovered(String aRoomId, IStandardRoom aRoom)
        {
            return new RoomChange(aRoomId, kNoIndex, ERoomChangeType.Undiscovered, aRoom);
        }

        /// <summary>
        /// The index is stored as given, with no range check.
        /// </summary>
        public static RoomChange WhenRoomAdded(String aRoomId, IStandardRoom aRoom, UInt32 aAtIndex)
        {
            return new RoomChange(aRoomId, aAtIndex, ERoomChangeType.Add, aRoom);
        }

        public static RoomChange WhenRoomRemoved(String aRoomId, IStandardRoom aRoom, UInt32 aAtIndex)
        {
            return new RoomChange(aRoomId, aAtIndex, ERoomChangeType.Remove, aRoom);
        }
    }
}
