/*
 * Parameters for the fullscreen artwork screen, carrying the media metadata to show.
 */
using bravarex.Core.Common.ViewModels;
using CyreTro.Os.App;

namespace bravarex.Core.Artwork
{
    public interface IFullscreenArtworkViewModelParams : IBravarexViewModelParams
    {
        IMediaMetadata Metadata { get; }
    }
}
