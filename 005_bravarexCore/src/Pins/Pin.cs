/*
 * A pin slot in a room, built once and not changed afterwards. The constructor stores the room,
 * index and preset, then works out the title, URI, artwork and shuffle flags through the value
 * converters and PinsManager. Equality is handed to a comparer that the caller injects.
 */
using System.Collections.Generic;
using bravarex.Core.ValueConverters.Pins;
using CyreTro.Os.App;

namespace bravarex.Core.Pins
{
    internal class Pin : IPin
    {
        private readonly IEqualityComparer<IPin> pinsComparer;

        public Pin(string roomId, uint index, IMediaPreset mediaPreset, IEqualityComparer<IPin> pinsComparer, ILocalisedTextProvider textProvider, ITagManager tagManager)
        {
            this.RoomId = roomId;
            this.Index = index;
            this.MediaPreset = mediaPreset;
            this.pinsComparer = pinsComparer;
            // A pin counts as assigned exactly when a preset is supplied. The two shuffle flags
            // below short-circuit on this, so PinsManager is never asked about an empty pin.
            this.IsAssigned = this.MediaPreset != null;
            // Each converter receives this while it is only partly built, and IsShuffled and
            // CanShuffle are still false at that point.
            this.Title = PinCellTitleValueConverter.Convert(this, textProvider, tagManager);
            this.PinUri = PinUriValueConverter.Convert(this);
            this.ArtworkUri = PinCellArtworkValueConverter.Convert(this, tagManager);
            this.IsShuffled = this.IsAssigned && PinsManager.IsPinShuffled(this, tagManager);
            this.CanShuffle = this.IsAssigned && PinsManager.CanPinBeShuffled(this, tagManager);
        }

        public string RoomId { get; }

        public uint Index { get; }

        /// <summary>
        /// One-based position for display: Index 0 shows as 1.
        /// </summary>
        public uint UIIndex => this.Index + 1;

        public IMediaPreset MediaPreset { get; }

        public string Title { get; }

        public string PinUri { get; }

        public string ArtworkUri { get; }

        public bool IsAssigned { get; }

        public bool IsShuffled { get; }

        public bool CanShuffle { get; }

        /// <summary>
        /// Delegates to the injected comparer, so what counts as equal is decided by the caller,
        /// not by this class.
        /// </summary>
        public bool Equals(IPin other) => this.pinsComparer.Equals(this, other);
    }
}
