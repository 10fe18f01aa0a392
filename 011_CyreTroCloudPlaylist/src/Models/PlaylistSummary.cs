/*
 * Holds one playlist's summary (ids, timestamps, name, totals, artwork thumbnails, links) and
 * stores the client passed to Deserialize.
 */
using System;
using System.Collections.Generic;
using CyreTro.CloudPlaylist.Clients;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.CloudPlaylist.Models
{
    public class PlaylistSummary : IPlaylistSummary, IDeserializable<CloudPlaylistClient>
    {
        public Guid Id { get; set; }
        public Guid VersionId { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        /// <summary>
        /// Not initialised here, so it is null until assigned.
        /// </summary>
        public List<string> ArtworkThumbnails { get; set; }
        public string Name { get; set; }
        public int TotalItems { get; set; }
        public int TotalDuration { get; set; }
        public List<Link> Links { get; set; }
        public CloudPlaylistClient Client { get; set; }

        /// <summary>
        /// Stores the client only; it does not pass it on to the Links entries.
        /// </summary>
        public void Deserialize(CloudPlaylistClient cloudPlaylistClient)
        {
            Client = cloudPlaylistClient;
        }
    }
}
