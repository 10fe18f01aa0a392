/*
 * Application settings screen. It exposes current flags, the preferred and current subnets, and
 * the selected auto-lock, layout, play-mode and appearance preferences. It pairs them with
 * commands that toggle each flag, clear the image cache, set a subnet or choose a new preference.
 */
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.Settings.Application.ViewModels
{
    public interface IApplicationViewModel : IBravarexViewModel, IMvxViewModel
    {
        bool RootOnReselect { get; }

        bool VerboseImageLogging { get; }

        bool PhysicalVolumeButtonsControlDSMVolume { get; }

        /// <summary>
        /// The subnets are exposed as strings here, while IApplicationSettings keeps the preferred
        /// subnet as a SubnetState.
        /// </summary>
        string PreferredSubnet { get; }

        string CurrentSubnet { get; }

        bool PresentedFromMainView { get; }

        EAutoLockPreference CurrentAutoLockPreference { get; }

        EAdaptiveLayoutPreference CurrentUpnpLayoutPreference { get; }

        EDefaultPlayModePreference CurrentDefaultPlayModePreference { get; }

        EAppAppearancePreference CurrentAppAppearancePreference { get; }

        IMvxCommand CommandTogglePhysicalVolumeButtonsControlDSMVolume { get; }

        IMvxCommand CommandToggleVerboseImageLogging { get; }

        IMvxCommand CommandClearImageCache { get; }

        IMvxCommand CommandToggleReselectRoot { get; }

        IMvxCommand CommandSetPreferredSubnet { get; }

        IMvxCommand CommandSetCurrentSubnet{ get; }

        IMvxCommand CommandSetNewAutoLockPreference { get; }

        IMvxCommand CommandSetUpnpLayoutPreference { get; }

        IMvxCommand CommandSetPlayModePreference { get; }

        IMvxCommand CommandSetAppAppearancePreference { get; }
    }
}
