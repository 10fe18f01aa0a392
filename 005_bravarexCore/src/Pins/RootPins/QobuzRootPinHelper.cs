/*
 * Builds root pins for the five Qobuz sections. Each pin URI carries the section's featured-albums
 * request as an encoded URL under path, plus an Album response type. It does not use the endpoint
 * udn or id that the KS helpers store.
 */
using bravarex.Core.Browse;
using CyreTro.Qobuz;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;
using StreamingService;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App.Pins;

namespace bravarex.Core.Pins.RootPins
{
    public class QobuzRootPinHelper : RootPinsHelperBase
    {
        public override EMediaEndpointSubType MepSubtype => EMediaEndpointSubType.Qobuz;

        /// <summary>
        /// A new set is built on each access; the tags here must match those that GetRequestPath
        /// handles.
        /// </summary>
        public override IEnumerable<uint> SupportedSectionTagIds => new HashSet<uint>
        {
            StreamingServiceQobuz.NewReleasesSection.Tag.Id,
            StreamingServiceQobuz.MostStreamedSection.Tag.Id,
            StreamingServiceQobuz.BestSellersSection.Tag.Id,
            StreamingServiceQobuz.QobuzPicksSection.Tag.Id,
            StreamingServiceQobuz.PressAwardsSection.Tag.Id,
        };

        public override string PinMode => "qobuz";

        public override string ServiceName => "Qobuz";

        protected override CyreTro.Os.App.Pins.EPinResponseType GetPinResponseFromEndpointTag(uint tagId)
        {
            // Every supported section reports Album; other tags throw.
            if (!this.SupportedSectionTagIds.Contains(tagId))
            {
                throw new InvalidOperationException($"Endpoint does not contain tag id : {tagId} in its root tabs/sections");
            }
            
            return CyreTro.Os.App.Pins.EPinResponseType.Album;
        }

        protected override string BuildRootPinUri(uint tagId)
        {
            var paramMap = new Dictionary<string, string>();

            var pinType = CyreTro.Os.App.Pins.EPinType.Container;

            // The section's request path goes through QobuzRequestFactory.GetFeaturedAlbums, then
            // RestApi.BuildUrl, then PinHelpers.EncodeUrl. The encoded result becomes the path
            // parameter.
            var requestPath = CyreTro.Os.App.Pins.PinHelpers.EncodeUrl(RestApi.BuildUrl(new QobuzRequestFactory().GetFeaturedAlbums(GetRequestPath(tagId))));
            
            paramMap.Add("path", requestPath);
            // For an unsupported tag, GetRequestPath above throws first, so this check is not
            // reached.
            paramMap.Add("response", this.GetPinResponseFromEndpointTag(tagId).ToResponseTypeString());
        
            return CyreTro.Os.App.Pins.PinHelpers.BuildPinUri(this.PinMode, pinType, paramMap);
        }

        /// <summary>
        /// Tag ids are compared one section at a time, and a tag that matches none of the five
        /// throws. Adding a section therefore means updating this method and SupportedSectionTagIds
        /// together.
        /// </summary>
        private string GetRequestPath(uint tagId)
        {
            if (StreamingServiceQobuz.NewReleasesSection.Tag.Id == tagId)
            {
                return StreamingServiceQobuz.NewReleasesSection.RequestPath;
            }

            if (StreamingServiceQobuz.MostStreamedSection.Tag.Id == tagId)
            {
                return StreamingServiceQobuz.MostStreamedSection.RequestPath;
            }

            if (StreamingServiceQobuz.BestSellersSection.Tag.Id == tagId)
            {
                return StreamingServiceQobuz.BestSellersSection.RequestPath;
            }
            
            if (StreamingServiceQobuz.QobuzPicksSection.Tag.Id == tagId)
            {
                return StreamingServiceQobuz.QobuzPicksSection.RequestPath;
            }
            
            if (StreamingServiceQobuz.PressAwardsSection.Tag.Id == tagId)
            {
                return StreamingServiceQobuz.PressAwardsSection.RequestPath;
            }

            throw new InvalidOperationException("Section doesnt support pins");   
        }
    }
}
