/*
 * Bundles a room identifier with the route segment and source handler that the base view-model
 * parameters take, and exposes it read-only.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Device.ViewModels.Pins
{
    public class PinConfigurationViewModelParams : BravarexViewModelParams
    {
        public PinConfigurationViewModelParams(string routeSegment, string sourceHandler, string roomId)
            : base(routeSegment, sourceHandler)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }
}
