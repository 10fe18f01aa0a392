/*
 * Broad media endpoint category, with Unknown as the unmatched case.
 */
namespace bravarex.Core.Browse
{
    public enum EMediaEndpointType
    {
        Music,
        StreamingService,
        Unknown,
        CloudPlaylist,
    }
}
