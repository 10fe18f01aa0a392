/*
 * Static lookup helpers keyed by service identifier strings. They map a service id to its display
 * name and to the firmware label it needs, both of which throw for unknown ids. They build special
 * logo URIs by appending a type query to the id, and list the ids that log in through OAuth. Qobuz
 * and Deezer values come from their own classes' constants, while the others are written inline.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using System;

namespace StreamingService
{
    public static class StreamingServiceHelpers
    {
        public static string GetServiceNameFromId(string serviceId)
        {
            switch (serviceId)
            {
                case "calmradio.com":
                    return "CalmRadio";
                case StreamingServiceQobuz.kServiceId:
                    return StreamingServiceQobuz.kServiceName;
                case "tidalhifi.com":
                    return "TIDAL";
                case "tunein.com":
                    return "TuneIn";
                case StreamingServiceDeezer.kServiceId:
                    return StreamingServiceDeezer.kServiceName;
                case "airable.radio":
                    return "airable Radio";
                default:
                    // An id that is not listed, including null, is not defaulted. It throws a
                    // plain Exception that names the id.
                    throw new Exception("No name could be found for the given serviceId: " + serviceId);
            }
        }

        public static string GetSupportedFirmwareForServiceId(string serviceId)
        {
            switch (serviceId)
            {
                case "calmradio.com":
                    return "Davaar 58";
                case StreamingServiceQobuz.kServiceId:
                    return StreamingServiceQobuz.kSupportedFirmware;
                case "tidalhifi.com":
                    return "Davaar 80";
                case "tunein.com":
                    return "Davaar 33";
                case StreamingServiceDeezer.kServiceId:
                    return StreamingServiceDeezer.kSupportedFirmware;
                case "airable.radio":
                    return "Davaar 87";
                default:
                    // This switch must be kept in step with the one in GetServiceNameFromId, or a
                    // service will have a name but no firmware entry.
                    throw new Exception($"The given ServiceId {serviceId} is unknown and therefore supported firmware can't be deduced");
            }
        }

        public static string GetLogoForServiceId(string serviceId)
        {
            // For example, "qobuz.com" becomes the special URI for "qobuz.com?type=header". The
            // hint variant below differs only in the type value.
            return SpecialUri.MakeSpecialUri(serviceId + "?type=header");
        }

        public static string GetHintLogoForServiceId(string serviceId)
        {
            return SpecialUri.MakeSpecialUri(serviceId + "?type=hint");
        }

        /// <summary>
        /// This is an array that is readonly only as a reference, so its elements can still be
        /// replaced. It lists Tidal and Deezer.
        /// </summary>
        public static readonly string[] kServicesSupportingOAuth = new[]
        {
            "tidalhifi.com",
            StreamingServiceDeezer.kServiceId
        };
    }
}
