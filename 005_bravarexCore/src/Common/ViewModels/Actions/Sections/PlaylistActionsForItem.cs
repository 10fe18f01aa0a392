/*
 * Holds the playlist permissions worked out for one media item, as returned by
 * PlaylistActionFetcher.GetPlaylistActionsFor. Its seven flags are set once in the constructor and
 * cannot change afterwards. The Peldevio section reads only the cloud add, remove and delete flags
 * and the service add flag.
 */
namespace bravarex.Core.Common.ViewModels.Actions.Sections
{
    internal class PlaylistActionsForItem
    {
        /// <summary>
        /// All seven parameters are positional booleans in the same order as the properties, so
        /// swapping two of them still compiles.
        /// </summary>
        public PlaylistActionsForItem(
            bool canBeAddedToKloudPlaylist, 
            bool canBeRemovedFromKloudPlaylist, 
            bool isKloudPlaylistThatCanBeDeleted, 
            
            bool canBeAddedToServicePlaylist,
            bool canBeRemovedFromServicePlaylist,
            bool isServicePlaylistThatCanBeDeleted,
            bool canModifyPlaylistDetails
        )
        {
            this.CanBeAddedToKloudPlaylist = canBeAddedToKloudPlaylist;
            this.CanBeRemovedFromKloudPlaylist = canBeRemovedFromKloudPlaylist;
            this.IsKloudPlaylistThatCanBeDeleted = isKloudPlaylistThatCanBeDeleted;

            this.CanBeAddedToServicePlaylist = canBeAddedToServicePlaylist;
            this.CanBeRemovedFromServicePlaylist = canBeRemovedFromServicePlaylist;
            this.IsServicePlaylistThatCanBeDeleted = isServicePlaylistThatCanBeDeleted;
            this.CanModifyPlaylistDetails = canModifyPlaylistDetails;
        }

        public bool CanBeAddedToKloudPlaylist { get; }
        public bool CanBeRemovedFromKloudPlaylist { get; }
        public bool IsKloudPlaylistThatCanBeDeleted { get; }
        
        public bool CanBeAddedToServicePlaylist { get; }
        public bool CanBeRemovedFromServicePlaylist { get; }
        public bool IsServicePlaylistThatCanBeDeleted { get; }
        public bool CanModifyPlaylistDetails { get; }
    }
}
