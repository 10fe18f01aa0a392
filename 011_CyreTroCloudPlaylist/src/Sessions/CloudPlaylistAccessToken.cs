/*
 * Holds an access token string and a caller-supplied action that Refresh runs. Refresh changes
 * AccessToken only if that action does so.
 */
using System;

namespace CyreTro.CloudPlaylist.Sessions
{
    public class CloudPlaylistAccessToken : ICloudPlaylistAccessToken
    {
        private readonly Action refreshTokenAction;
        public string AccessToken { get; set; }

        public CloudPlaylistAccessToken(Action refreshTokenAction)
        {
            // Starts as an empty string rather than null.
            AccessToken = string.Empty;
            this.refreshTokenAction = refreshTokenAction;
        }

        public CloudPlaylistAccessToken(Action refreshTokenAction, string accessToken)
        {
            AccessToken = accessToken;
            this.refreshTokenAction = refreshTokenAction;
        }

        public void Refresh()
        {
            // If the action was passed in as null, this call throws a NullReferenceException.
            refreshTokenAction.Invoke();
        }
    }
}
