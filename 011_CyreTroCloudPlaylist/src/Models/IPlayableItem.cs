/*
 * Read-only contract for one playable item's metadata. It covers identity, type and provider;
 * titles and artwork; credits and album details; publication and series data; disc and track
 * numbering; and audio format. People and genre fields are lists, so an item can carry several
 * values. Counts, numbering and audio figures are unsigned integers, so they cannot be negative.
 */
using System;
using System.Collections.Generic;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.CloudPlaylist.Models
{
    public interface IPlayableItem
    {
        string Id { get; }
        
        EDatumType Type { get; }

        string Provider { get; }

        string Title { get; }

        string Artwork { get; }

        string Uri { get; }

        List<string> Artist { get; } 

        List<string> Composer { get; }

        List<string> Conductor { get; }

        List<string> Genre { get; }

        string AlbumTitle { get; }

        string AlbumArtwork { get; }

        List<string> AlbumArtist { get; }

        List<string> AlbumGenre { get; }

        uint Year { get; }
        
        List<string> Author { get; }

        List<string> Narrator { get; }

        List<string> Performer { get; }

        string Publisher { get; }

        /// <summary>
        /// Published is a non-nullable DateTime, so an item without a date still returns some
        /// value.
        /// </summary>
        DateTime Published { get; }
        
        string Website { get; }

        string Location { get; }

        string Details { get; }

        string Description { get;  }

        string Work { get; }

        string Movement { get; }

        string Show { get; }

        /// <summary>
        /// Episode, Disc and Track are paired with TotalEpisodes, TotalDiscs and TotalTracks,
        /// separating position from count.
        /// </summary>
        uint Episode { get; }

        uint TotalEpisodes { get; }

        uint Disc { get; }

        uint TotalDiscs { get; }

        uint Track { get; }

        uint TotalTracks { get; }
        
        uint Channels { get; }

        uint BitDepth { get; }

        uint SampleRate { get; }

        uint BitRate { get; }

        uint Duration { get; }

        string MimeType { get; }

        uint Rating { get; }

        string Extensions { get; }
    }
}
