using System.Collections.Generic;

namespace CyreTro.CalmRadio
{
    /// <summary>
    /// A category of channels; Image is a path on the artwork server.
    /// </summary>
    public interface ICategory
    {
        string Id { get; }
        string Name { get; }
        string Image { get; }
    }

    /// <summary>
    /// A channel; Streams maps a stream key (e.g. "free_128", "320") to its address.
    /// </summary>
    public interface IChannel
    {
        string Id { get; }
        string Title { get; }
        string Description { get; }
        string Image { get; }
        bool Active { get; }
        IDictionary<string, string> Streams { get; }
    }

    internal class Category : ICategory
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
    }

    internal class Channel : IChannel
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public bool Active { get; set; }
        public IDictionary<string, string> Streams { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// The channels of one category, as channels.json lists them.
    /// </summary>
    internal class ChannelGroup
    {
        public string Category { get; set; }
        public List<Channel> Channels { get; set; } = new List<Channel>();
    }
}
