/*
 * Single flag; note the spelling IsPresentedFullscreen here, against IsPresentedFullScreen on the
 * view model.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Common.Volume
{
    public interface IVolumeViewModelParams : IBravarexViewModelParams
    {
        bool IsPresentedFullscreen { get; }
    }
}
