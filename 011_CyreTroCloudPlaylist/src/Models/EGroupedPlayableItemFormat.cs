/*
 * Lists four formats for grouped playable items, Complete through ItemsOnly.
 */
namespace CyreTro.CloudPlaylist.Models
{
    public enum EGroupedPlayableItemFormat
    {
        Complete,
        IdOnly,
        IdTitleAndArtworkOnly,
        ItemsOnly,
    }
}
