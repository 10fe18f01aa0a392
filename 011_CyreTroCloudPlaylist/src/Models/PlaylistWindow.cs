/*
 * Describes one requested slice of a playlist: the first index and count asked for, the overall
 * totals, and the grouped items returned. The items are held in a read-only collection.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CyreTro.CloudPlaylist.Clients;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.CloudPlaylist.Models
{
    public class PlaylistWindow : IPlaylistWindow, IDeserializable<CloudPlaylistClient>
    {
        public Guid Id { get; set; }
        public Guid VersionId { get; set; }
        public int FirstIndexRequested { get; set; }
        public int ItemsRequested { get; set; }
        public int TotalItems { get; set; }
        public int TotalItemGroups { get; set; }
        public int TotalSingletonItems { get; set; }
        /// <summary>
        /// Callers cannot add or remove items through this collection, but the whole property can
        /// still be replaced.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<GroupedPlayableItem> Items { get; set; }

        public List<Link> Links { get; set; }
        public CloudPlaylistClient Client { get; set; }

        /// <summary>
        /// Sets only this window's Client; the grouped items in Items are not given the client
        /// here.
        /// </summary>
        public void Deserialize(CloudPlaylistClient cloudPlaylistclient)
        {
            Client = cloudPlaylistclient;
        }
    }
}
