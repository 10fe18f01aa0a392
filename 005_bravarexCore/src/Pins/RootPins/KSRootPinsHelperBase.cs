/*
 * Builds pin URIs that address an endpoint by udn and id. BuildPinnableRootSectionDatum stores
 * both on the instance, and BuildRootPinUri reads them back when the base method calls it.
 */
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;

namespace bravarex.Core.Pins.RootPins
{
    /// <summary>
    /// Shared pin URI building for Selbelia Server endpoints. The pin addresses the endpoint by its
    /// udn and id.
    /// </summary>
    public abstract class KSRootPinsHelperBase : RootPinsHelperBase
    {
        public string? EndpointUdn { get; set; }
        public string? EndpointId { get; set; }

        public override string PinMode => "cyretro.me";

        public override IMediaDatum BuildPinnableRootSectionDatum(uint tagId, string pinTitle, string? endpointUdn = null, string? endpointId = null)
        {
            // These are stored before calling base because the base method calls BuildRootPinUri,
            // which reads these properties. The values stay on the instance until the next call.
            this.EndpointUdn = endpointUdn;
            this.EndpointId = endpointId;

            return base.BuildPinnableRootSectionDatum(tagId, pinTitle, endpointUdn, endpointId);
        }

        protected override string BuildRootPinUri(uint tagId)
        {
            EPinResponseType? type = GetPinResponseFromEndpointTag(tagId);
            var pinType = EPinType.Container;

            // The tag id is written in decimal, so tag 42 gives list=42 alongside the endpoint's
            // udn and me values.
            var paramMap = new Dictionary<string, string>
            {
                { "udn", this.EndpointUdn! },
                { "me", this.EndpointId! },
                { "list", tagId.ToString() }
            };

            if (type.HasValue)
            {
                paramMap.Add("response", type.Value.ToResponseTypeString());
            }
        
            return PinHelpers.BuildPinUri(PinMode, pinType, paramMap);
        }
    }
}
