/*
 * Holds Spotify's service id and display name, and nothing else.
 */
using System.Reactive;
using CyreTro.Os.App;

namespace StreamingService
{
    public class StreamingServiceSpotify
    {
        public const string kServiceId = "spotify.connect";
        public const string kServiceName = "Spotify";
    }
}
