/*
 * Artist role that pairs a numeric category id with its category name.
 */
namespace CyreTro.Tidal
{
    public interface IArtistRole
    {
        long CategoryId { get; set; }
        string Category { get; set; }
    }
}
