/*
 * Settable streaming availability: a ready flag, a start date, an allow flag and a premium-only
 * flag.
 */
namespace CyreTro.Tidal
{
    public interface IStreamable
    {
        bool StreamReady { get; set; }
        string StreamStartDate { get; set; }
        bool AllowStreaming { get; set; }
        bool PremiumStreamingOnly { get; set; }
    }
}
