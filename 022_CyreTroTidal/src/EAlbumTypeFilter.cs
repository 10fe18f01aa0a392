/*
 * Album type filter choices: all, albums, EPs and singles, or compilations.
 */
namespace CyreTro.Tidal
{
    public enum EAlbumTypeFilter
    {
        ALL,
        ALBUMS,
        EPSANDSINGLES,
        COMPILATIONS
    }
}
