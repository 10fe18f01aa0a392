/*
 * Carries the playlist name that the factory reads from a metadata title tag.
 */
namespace jalteZo
{
    public class CloudPlaylistCreationInformation
    {
        public string PlaylistName { get; set; }
    }
}
