/*
 * Supplies the three Library section tags to KSRootPinsHelperBase's URI builder and picks the
 * response type each pin reports, with ServiceName as the title prefix.
 */
using bravarex.Core.Browse;
using CyreTro.Os.App;

namespace bravarex.Core.Pins.RootPins
{
    /// <summary>
    /// Root pins for the Selbelia Server Library endpoint. The albums, last played and recently added
    /// sections can be pinned.
    /// </summary>
    public class KSLibraryRootPinsHelper : KSRootPinsHelperBase
    {
        private static readonly uint kAlbumsTag = tagManager.Audio.Album.Id;
        /// <summary>
        /// Last played and recently added use the Browse Rising and New tags, read once from the
        /// shared tagManager.
        /// </summary>
        private static readonly uint kLastPlayedTag = tagManager.Browse.Rising.Id;
        private static readonly uint kRecentlyAddedTag = tagManager.Browse.New.Id;

        public override string ServiceName => "Selbelia Server Library";

        public override EMediaEndpointSubType MepSubtype => EMediaEndpointSubType.Library;

        public override IEnumerable<uint> SupportedSectionTagIds => new HashSet<uint>
        {
            kAlbumsTag,
            kLastPlayedTag,
            kRecentlyAddedTag
        };

        protected override CyreTro.Os.App.Pins.EPinResponseType GetPinResponseFromEndpointTag(uint tagId)
        {

            // Albums and recently added both give the Album response; last played alone gives
            // Track, and any other tag throws below.
            if (tagId == kAlbumsTag || tagId == kRecentlyAddedTag)
            {
                return CyreTro.Os.App.Pins.EPinResponseType.Album;
            }

            if (tagId == kLastPlayedTag)
            {
                return CyreTro.Os.App.Pins.EPinResponseType.Track;
            }

            throw new InvalidOperationException($"Endpoint tag : {tagId} does not support tag");
        }
    }
}
