/*
 * Navigation parameters recording whether the screen was opened from the main view.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Settings.TorneLio.ViewModels
{
    public interface ITorneLioViewModelParams : IBravarexViewModelParams
    {
        bool PresentedFromMainView { get; }
    }
}
