/*
 * RadioRoot wraps a header and a list of radios. Deserialize passes the client to each radio so
 * GetSchedule can work, and it needs Body to be non-null.
 */
using CyreTro.MediaEndpoint.Support;
using System.Collections.Generic;

namespace CyreTro.TuneIn
{
    public class RadioRoot : IRadioRoot, IDeserializable<TuneInClient>
    {
        public Head Head { get; set; }
        public List<Radio> Body { get; set; }
        public TuneInClient Client { get; set; }
        public void Deserialize(TuneInClient aClient)
        {
            Client = aClient;
            foreach (var item in Body)
            {
                item.Deserialize(aClient);
            }
        }
    }
}
