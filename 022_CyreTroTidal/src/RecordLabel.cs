/*
 * A record label with its sub-label and provider names and ids. Deserialize stores the TidalClient
 * it is given in Client; nothing else is read or changed.
 */
namespace CyreTro.Tidal
{
    using CyreTro.MediaEndpoint.Support;
    public class RecordLabel : IRecordLabel, IDeserializable<TidalClient>
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        public uint SubLabelId { get; set; }
        public string SubLabelName { get; set; }
        public uint ProviderId { get; set; }
        public string ProviderName { get; set; }
        public TidalClient Client { get; set; }

        public void Deserialize(TidalClient aSession)
        {
            Client = aSession;
        }
    }
}
