/*
 * Supplies the album and tracks tag ids to KSRootPinsHelperBase's URI builder and maps each to a
 * pin response type. ServiceName is used as the pin title prefix.
 */
using bravarex.Core.Browse;
using CyreTro.Os.App;

namespace bravarex.Core.Pins.RootPins
{
    /// <summary>
    /// Root pins for the Selbelia Server iTunes endpoint. Only the album and track sections can be
    /// pinned.
    /// </summary>
    public class KSItunesRootPinHelper : KSRootPinsHelperBase
    {
        /// <summary>
        /// Read once from the shared static tagManager when the type initialises.
        /// </summary>
        private static readonly uint kAlbumsTag = tagManager.Audio.Album.Id;
        private static readonly uint kTracksTag = tagManager.Audio.Tracks.Id;
        
        public override string ServiceName => "Selbelia Server iTunes";

        public override EMediaEndpointSubType MepSubtype => EMediaEndpointSubType.Itunes;

        public override IEnumerable<uint> SupportedSectionTagIds => new HashSet<uint>
        {
            kAlbumsTag,
            kTracksTag
        };

        protected override CyreTro.Os.App.Pins.EPinResponseType GetPinResponseFromEndpointTag(uint tagId)
        {
            if (tagId == kAlbumsTag)
            {
                return CyreTro.Os.App.Pins.EPinResponseType.Album;
            }

            if (tagId == kTracksTag)
            {
                return CyreTro.Os.App.Pins.EPinResponseType.Track;
            }

            // Any tag outside the two supported ones throws; IsSectionTagPinnable tests the same
            // pair beforehand.
            throw new InvalidOperationException($"Endpoint tag : {tagId} does not support tag");
        }
    }
}
