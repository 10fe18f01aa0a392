/*
 * Persisted application settings, also convertible to a fallback SettingsState. It stores the
 * install ID, behaviour flags, privacy opt-ins, each preference enum, the preferred subnet, and
 * user contact details. It also keeps the last acknowledged campaign number.
 */
using bravarex.Core.Settings.Application;
using linnCrashReport.Interfaces;

namespace bravarex.Core.Settings.Store
{
    public interface IApplicationSettings : IPersistence, IFallbackSettings<SettingsState>
    {
        string InstallId { get; set; }

        bool RootOnReselect { get; set; }

        bool SendCrashReports { get; set; }

        bool SendAnalytics { get; set; }

        bool PhysicalVolumeButtonsControlDSMVolume { get; set; }

        EAutoLockPreference AutoLockPreference { get; set; }

        EAdaptiveLayoutPreference UpnpLayoutPreference { get; set; }

        EDefaultPlayModePreference DefaultPlayModePreference { get; set; }

        EAppAppearancePreference AppAppearancePreference { get; set; }

        /// <summary>
        /// The preferred subnet is held as a SubnetState here, while IApplicationViewModel exposes
        /// it as a string.
        /// </summary>
        SubnetState PreferredSubnet { get; set; }

        string Email { get; set; }

        string Forename { get; set; }

        string Surname { get; set; }

        string Comment { get; set; }

        uint LastAcknowledgedCampaign { get; set; }
    }
}
