/*
 * Helps pin root browse sections: checks whether a section tag is pinnable and builds the media
 * datum for one.
 */
using bravarex.Core.Browse;
using CyreTro.Os.App;

namespace bravarex.Core.Pins.RootPins
{ 
    public interface IRootPinsHelper
    {
        bool IsSectionTagPinnable(uint tag);
        EMediaEndpointSubType MepSubtype { get; }
        /// <summary>
        /// Endpoint UDN and id are optional and default to null.
        /// </summary>
        IMediaDatum BuildPinnableRootSectionDatum(uint tagId, string pinTitle, string endpointUdn = null, string endpointId = null);
    }
}
