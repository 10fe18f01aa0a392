/*
 * Holds the playlist tab label given to the constructor, exposed as Playlists.
 */
namespace CyreTro.CloudPlaylist.MediaEndpoint
{
    public class Localisation : ILocalisation
    {
        public Localisation(string playlistTab)
        {
            Playlists = playlistTab;
        }

        public string Playlists { get; private set; }
    }
}
