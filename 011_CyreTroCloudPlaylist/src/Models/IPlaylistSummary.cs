/*
 * Read-only playlist summary: ids, timestamps, artwork thumbnails, name, item and duration totals,
 * and links.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using CyreTro.Os;
using CyreTro.MediaEndpoint.Support;
using System;

namespace CyreTro.CloudPlaylist.Models
{
    public interface IPlaylistSummary
    {
        Guid Id { get; } 

        /// <summary>
        /// The attribute names this member version for Newtonsoft.Json.
        /// </summary>
        [JsonProperty(PropertyName = "version")]
        Guid VersionId { get; }

        DateTime Created { get; }
        
        DateTime Modified { get; }

        List<string> ArtworkThumbnails { get; }

        string Name { get; }

        int TotalItems { get; }

        int TotalDuration { get; }

        List<Link> Links { get; }
    }
}
