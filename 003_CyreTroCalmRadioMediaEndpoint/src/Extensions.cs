/*
 * Recognises data from this service: a datum qualifies when its Id contains the service's domain,
 * and is a station when its first type tag is also the radio station tag.
 */
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.CalmRadio.MediaEndpoint
{
    public static class Extensions
    {
        public static bool IsCalmRadioStation(this ITagManager aTagManager, IMediaDatum aMediaDatum)
        {
            return aMediaDatum is object &&
                   aMediaDatum.IsCalmRadioDatum() &&
                   aMediaDatum.Type.Any() &&
                   aMediaDatum.Type.First() == aTagManager.Radio.Station;
        }

        public static bool IsCalmRadioDatum(this IMediaDatum aMediaDatum)
        {
            return aMediaDatum is object &&
                   aMediaDatum.Id is object &&
                   aMediaDatum.Id.Contains("calmradio.com");
        }
    }
}
