/*
 * kLosslessQuality names the LOSSLESS quality level alongside the HighestSoundQuality string.
 */
namespace CyreTro.Tidal
{
    public class Subscription
    {
        public const string kLosslessQuality = "LOSSLESS";

        public string HighestSoundQuality { get; set; }
    }
}
