/*
 * Defines three immutable Redux actions, each carrying only a media endpoint id that is set once
 * in its constructor. Their payloads are identical, so a handler can tell them apart only by type.
 */
using Redux;

namespace bravarex.Core.Browse.Store
{
    internal class MediaEndpointRemove : IAction
    {
        public MediaEndpointRemove(string mediaEndpointId)
        {
            MediaEndpointId = mediaEndpointId;
        }

        public string MediaEndpointId { get; }
    }

    internal class ConfiguredMediaEndpointAdd : IAction
    {
        public ConfiguredMediaEndpointAdd(string mediaEndpointId)
        {
            MediaEndpointId = mediaEndpointId;
        }

        public string MediaEndpointId { get; }
    }

    internal class ConfiguredMediaEndpointRemove : IAction
    {
        public ConfiguredMediaEndpointRemove(string mediaEndpointId)
        {
            MediaEndpointId = mediaEndpointId;
        }

        public string MediaEndpointId { get; }
    }
}
