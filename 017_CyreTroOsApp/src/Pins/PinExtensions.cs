/*
 * Turns the pin enums into lowercase strings for pin URIs and tags. For example, EPinType.Track
 * gives "track", because the member name is lowercased with the invariant culture.
 */
namespace CyreTro.Os.App.Pins
{
    public static class PinExtensions
    {
        public static string ToTypeString(this EPinType pinType)
        {
            return pinType.ToString().ToLowerInvariant();
        }

        public static string ToModeString(this EPinMode pinMode)
        {
            return pinMode.ToString().ToLowerInvariant();
        }

        public static string ToResponseTypeString(this EPinResponseType pinResponseType)
        {
            return pinResponseType.ToString().ToLowerInvariant();
        }
    }
}
