/*
 * Three artwork sizes, plus k-prefixed aliases that share the same values.
 */
namespace CyreTro.Tidal
{
    public enum EArtworkResolution
    {
        Low,
        Medium,
        High,
        kSmall = Low,
        kMedium = Medium,
        kLarge = High
    }
}
