/*
 * Carries the base address a session uses and defaults it to the production value.
 */
namespace CyreTro.CloudPlaylist.Sessions
{
    public class CloudPlaylistSessionOptions
    {
        /// <summary>
        /// Public static and not readonly, so a reassignment changes the default for options
        /// created afterwards.
        /// </summary>
        public static string kProductionDefaultBaseUri = "https://api.vendor.example/";
        public static string kDevelopmentDefaultBaseUri = "https://beta-api.vendor.example/";

        public string BaseUri { get; set; }

        public CloudPlaylistSessionOptions()
        {
            BaseUri = kProductionDefaultBaseUri;
        }
    }
}
