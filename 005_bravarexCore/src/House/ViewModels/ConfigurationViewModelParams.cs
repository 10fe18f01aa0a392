/*
 * Navigation parameters for configuration pages: the base handler key and route segment, plus the
 * id of the room being configured.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.House.ViewModels
{
    public class ConfigurationViewModelParams : BravarexViewModelParams, IConfigurationViewModelParams
    {
        public ConfigurationViewModelParams(string roomId, string handlerKey, string fullRouteSegment)
            : base(handlerKey, fullRouteSegment)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }
}
