/*
 * Plain pair of Rel and Href strings with no behaviour.
 */
using Newtonsoft.Json;

namespace CyreTro.CloudPlaylist.Models
{
    public class Link : ILink
    {
        public string Rel { get; set; }
        public string Href { get; set; }
    }
}
