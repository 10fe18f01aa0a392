/*
 * Selects the API environment; V1 is an alias of Production.
 */
namespace CyreTro.Tidal
{
    public enum ETidalApi
    {
        Production,
        Staging,
        V1 = Production
    }
}
