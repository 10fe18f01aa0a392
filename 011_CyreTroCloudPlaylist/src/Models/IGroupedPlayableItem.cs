/*
 * Pairs a PlayableItem with a group id and a nullable Index.
 */
namespace CyreTro.CloudPlaylist.Models
{
    public interface IGroupedPlayableItem
    {
        PlayableItem PlayableItem { get; }

        string GroupId { get; }

        int? Index { get; }
    }
}
