/*
 * Contributor with a settable name and an unsigned numeric id.
 */
namespace CyreTro.Tidal
{
    public interface IContributor
    {
        string Name { get; set; }
        uint Id { get; set; }
    }
}
