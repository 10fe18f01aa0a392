/*
 * Read-only view of one pin in a room: two indices, Index and UIIndex, the preset it holds,
 * display text and artwork, and shuffle state. Through IEquatable<IPin>, equality goes through the
 * implementer's Equals.
 */
using CyreTro.Os.App;
using System;

namespace bravarex.Core.Pins
{
    public interface IPin : IEquatable<IPin>
    {
        string RoomId { get; }

        uint Index { get; }

        uint UIIndex { get; }

        IMediaPreset MediaPreset { get; }

        // Accessors.
        string Title { get; }

        string PinUri { get; }

        string ArtworkUri { get; }

        bool IsAssigned { get; }
        
        bool CanShuffle { get; }
        
        bool IsShuffled { get; }
    }
}
