/*
 * Finer classification of a media endpoint, including an Unknown value for endpoints that match no
 * listed kind.
 */
namespace bravarex.Core.Browse
{
    public enum EMediaEndpointSubType
    {
        UPnP,
        Library,
        Itunes,
        Device,
        Tidal,
        Qobuz,
        CalmRadio,
        TuneIn,
        Deezer,
        Unknown,
        CloudPlaylists,
        AirableRadio
    }
}
