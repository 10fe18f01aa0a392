using System;
using System.Collections.Generic;

namespace bravarex.Core.Pins
{
    /// <summary>
    /// Two pins are equal when they are the same slot of the same room showing the same content,
    /// so a slot whose content changed counts as a replacement. Pin.Equals calls this comparer, so
    /// it never calls IPin.Equals itself.
    /// </summary>
    public class PinsComparer : IEqualityComparer<IPin>
    {
        public bool Equals(IPin x, IPin y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x is null || y is null)
            {
                return false;
            }
            return x.RoomId == y.RoomId
                && x.Index == y.Index
                && x.IsAssigned == y.IsAssigned
                && x.IsShuffled == y.IsShuffled
                && x.Title == y.Title
                && x.PinUri == y.PinUri
                && x.ArtworkUri == y.ArtworkUri;
        }

        public int GetHashCode(IPin pin) => HashCode.Combine(pin.RoomId, pin.Index);
    }
}
