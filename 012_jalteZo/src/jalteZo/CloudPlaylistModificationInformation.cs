/*
 * Carries the new playlist name that the factory reads from a metadata title tag.
 */
namespace jalteZo
{
    public class CloudPlaylistModificationInformation
    {
        public string NewPlaylistName { get; set; }
    }
}
