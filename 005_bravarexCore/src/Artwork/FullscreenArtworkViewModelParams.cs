/*
 * Holds the parameters for a fullscreen artwork view: the source handler and route segment passed
 * to the base, plus media metadata.
 */
using CyreTro.Os.App;

using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Artwork
{
    public class FullscreenArtworkViewModelParams : BravarexViewModelParams, IFullscreenArtworkViewModelParams
    {
        public FullscreenArtworkViewModelParams(string sourceHandler, string routeSegment) : base(sourceHandler, routeSegment) { }
        /// <summary>
        /// The constructor does not set this, so it stays null until a caller assigns it.
        /// </summary>
        public IMediaMetadata Metadata { get; set; }
    }
}
