/*
 * Groups that media endpoints can be sorted into for display.
 */
namespace bravarex.Core.Browse
{
    public enum EEndpointGroupType
    {
        Linn,
        InternetRadio,
        StreamingServices,
        MediaServers,
    }
}
