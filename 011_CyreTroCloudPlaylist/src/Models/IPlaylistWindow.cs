/*
 * Read-only window onto part of a playlist. It holds the requested start index and count,
 * playlist-wide totals, a read-only collection of grouped items, and links.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using CyreTro.Os;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.CloudPlaylist.Models
{
    public interface IPlaylistWindow
    {
        Guid Id { get; } 

        [JsonProperty(PropertyName = "version")]
        Guid VersionId { get; }

        /// <summary>
        /// The JSON names index, count and version map to FirstIndexRequested, ItemsRequested and
        /// VersionId.
        /// </summary>
        [JsonProperty(PropertyName = "index")]
        int FirstIndexRequested { get; }

        [JsonProperty(PropertyName = "count")]
        int ItemsRequested { get; }

        int TotalItems { get; }

        int TotalItemGroups { get; }

        int TotalSingletonItems { get; }

        ReadOnlyCollection<GroupedPlayableItem> Items { get; }

        List<Link> Links { get; }
    }
}
