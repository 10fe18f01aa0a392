/*
 * Record label with its sub-label and its provider, each given as an id and a name.
 */
namespace CyreTro.Tidal
{
    public interface IRecordLabel
    {
        uint Id { get; }
        string Name { get; }
        uint SubLabelId { get; }
        string SubLabelName { get; }
        uint ProviderId { get; }
        string ProviderName { get; }
    }
}
