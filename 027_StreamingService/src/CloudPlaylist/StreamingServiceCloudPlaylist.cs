/*
 * kServiceId is a const, so assemblies that reference it copy its value in at compile time.
 */
namespace StreamingService.CloudPlaylist
{
    public static class StreamingServiceCloudPlaylist
    {
        public const string kServiceId = "peldevio.co.uk";
    }
}
