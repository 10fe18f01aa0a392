using Core.Common.Support;
using CyreTro.Os.App;

namespace bravarex.Core.Queue
{
    /// <summary>
    /// Encapsulates comparison of queue items.
    /// </summary>
    public class QueueItemComparer :
        EqualityComparer<IQueueItem>,
        IChangeComparer<IQueueItem>
    {
        /// <summary>
        /// True when the item's state representation differs between x and y, comparing hash codes.
        /// Two different strings can produce the same hash, so an occasional change can go
        /// unreported.
        /// </summary>
        public bool StateChanged(IQueueItem x, IQueueItem y)
        {
            return GetStateHashCode(x) != GetStateHashCode(y);
        }

        /// <summary>
        /// Get hash code for the item state.
        /// </summary>
        /// <param name="obj">item</param>
        /// <returns>hash code</returns>
        public int GetStateHashCode(IQueueItem obj)
        {
            // Identity and state are joined with "@". For example, a playing, unselected single
            // track at index 3 gives "...|id@--p---o=-[3]".
            return (ItemRepresentation(obj) + "@" + StateRepresentation(obj)).GetHashCode();
        }

        public override bool Equals(IQueueItem? x, IQueueItem? y)
        {
            // Two items are equal when their identifier Ids match and their concrete types match.
            // A header and a track that share an Id are therefore not equal, which agrees with
            // GetHashCode including the type.
            return x!.CreateIdentifier().Id == y!.CreateIdentifier().Id && x.GetType() == y.GetType();
        }

        /// <summary>
        /// Get hash code for the item itself, not including the state of the item.
        /// </summary>
        /// <param name="obj">item</param>
        /// <returns>hash code</returns>
        public override int GetHashCode(IQueueItem obj)
        {
            // Uses the type and Id only, so a change in playback state does not move an item to a
            // different hash bucket.
            return ItemRepresentation(obj).GetHashCode();
        }

        private static string ItemRepresentation(IQueueItem obj)
        {
            return obj.GetType() + "|" + obj.CreateIdentifier().Id;
        }

        private static string StateRepresentation(IQueueItem obj)
        {
            // One character per flag, with "-" when the flag is off, so every combination produces
            // a distinct string.
            string buffering = obj.Buffering ? "b" : "-";
            string playing = obj.Playing ? "p" : "-";
            string selected = obj.Selected ? "s" : "-";
            string offsets = "o=-";
            // Only headers carry Offsets; for every other item the text stays "o=-".
            if (obj is IQueueItemHeader header)
            {
                offsets = $"o={header.Offsets}";
            }
            // The Index is included, so moving an item to a new position counts as a state change
            // even when its flags are the same.
            return $"{buffering}-{playing}-{selected}-{offsets}[{obj.Index}]";
        }
    }
}
