/*
 * Navigation parameters for application settings, recording whether the screen was opened from the
 * main view.
 */
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Settings.Application.ViewModels
{
    public interface IApplicationViewModelParams : IBravarexViewModelParams
    {
        bool PresentedFromMainView { get; }
    }
}
