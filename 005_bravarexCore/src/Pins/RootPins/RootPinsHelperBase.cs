/*
 * Template for section pin data shared by all root pin helpers. Derived classes supply the
 * subtype, pinnable tags, pin mode, service name and URI. BuildPinnableRootSectionDatum asserts
 * that mode and name are set, builds the title and asks for the URI. It then packs title, mode,
 * Container type and URI into metadata wrapped in a MediaDatum.
 */
using bravarex.Core.Browse;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;

namespace bravarex.Core.Pins.RootPins
{
    public abstract class RootPinsHelperBase : IRootPinsHelper
    {
        /// <summary>
        /// One static TagManager serves every derived helper, including their own static tag
        /// fields.
        /// </summary>
        protected static readonly ITagManager tagManager = new TagManager();
        
        public abstract EMediaEndpointSubType MepSubtype { get; }
        
        public abstract IEnumerable<uint> SupportedSectionTagIds { get; }

        /// <summary>
        /// Builders throw on tags outside this set, so callers can check here first.
        /// </summary>
        public bool IsSectionTagPinnable(uint tagId)
        {
            return this.SupportedSectionTagIds.Contains(tagId);
        }

        public abstract string PinMode { get; }
        
        public abstract string ServiceName { get; }
        
        /// <summary>
        /// The endpoint arguments are not used here; KSRootPinsHelperBase overrides this method to
        /// keep them.
        /// </summary>
        public virtual IMediaDatum BuildPinnableRootSectionDatum(uint tagId, string pinTitle, string? endpointUdn = null, string? endpointId = null)
        {
            var pinType = EPinType.Container;

            Do.Assert(this.PinMode != null, "No pin mode was found for the given subtype. Is this a new service requiring section pins?");
            Do.Assert(this.ServiceName != null, "No title prefix was found for the given subtype. Is this a new service requiring section pins?");

            // For ServiceName "Qobuz" and pinTitle "New Releases", this gives "Qobuz ~ New
            // Releases".
            string title = $"{this.ServiceName} ~ {pinTitle}";
            var uri = BuildRootPinUri(tagId);

            var mediaMetaData = new MediaMetadata();
            mediaMetaData.Add(tag : tagManager.Audio.Title, value : title, split : false);
            mediaMetaData.Add(tag : tagManager.Pins.Mode, value : this.PinMode, split : false);
            mediaMetaData.Add(tag : tagManager.Pins.Type, value : pinType.ToTypeString(), split : false);
            mediaMetaData.Add(tag : tagManager.Pins.Uri, value : uri, split : false);

            return new MediaDatum(mediaMetaData, "wrapper", new [] { tagManager.Container.Title });
        }

        protected abstract EPinResponseType GetPinResponseFromEndpointTag(uint tagId);

        protected abstract string BuildRootPinUri(uint tagId);
    }
}
