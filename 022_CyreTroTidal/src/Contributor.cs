/*
 * Contributor records read from JSON, grouped by type in ContributorEntry. Their Deserialize
 * methods only store the given TidalClient in Client and read no data.
 */
namespace CyreTro.Tidal
{
    using System.Collections.Generic;
    using CyreTro.MediaEndpoint.Support;
    public class Contributor : IContributor, IDeserializable<TidalClient>
    {
        public string Name { get; set; }
        public uint Id { get; set; }

        public TidalClient Client { get; set; }

        public void Deserialize(TidalClient client)
        {
            Client = client;
        }
    }

    /// <summary>
    /// Groups the contributors that share one Type value.
    /// </summary>
    class ContributorEntry : IContributorEntry, IDeserializable<TidalClient>
    {
        public string Type { get; set; }

        public List<Contributor> Contributors { get; set; }

        public TidalClient Client { get; set; }

        public void Deserialize(TidalClient client)
        {
            Client = client;
        }
    }
}
