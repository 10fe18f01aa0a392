/*
 * Exposes an access token string plus a parameterless Refresh call.
 */
namespace CyreTro.CloudPlaylist.Sessions
{
    public interface ICloudPlaylistAccessToken
    {
        string AccessToken { get; }

        void Refresh();
    }
}
