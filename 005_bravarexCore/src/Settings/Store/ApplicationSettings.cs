/*
 * Exposes the stored application preferences as typed properties over an ISettings key-value
 * store, and builds an initial SettingsState from them. Each getter reads its own string key
 * through GetValueOrDefault and supplies a fixed default when nothing is stored. Each setter
 * writes straight back with AddOrUpdateValue, so this object caches nothing. ToState combines the
 * stored values with fixed starting values for the parts of SettingsState that are not kept here,
 * such as the subnet list, the current subnet and the current IP.
 */
using System;


using linnCrashReport.Interfaces;
using bravarex.Core.Settings.Application;
using teldaBex;
using evtaFen;

namespace bravarex.Core.Settings.Store
{
    /// <summary>
    /// Holds no values of its own, so two instances over the same ISettings see each other's writes
    /// at once.
    /// </summary>
    internal class ApplicationSettings : IApplicationSettings, IPersistence, IFallbackSettings<SettingsState>
    {
        /// <summary>
        /// Storage keys, one per property. A getter only finds what was written under exactly the
        /// same string. Changing a key leaves values saved under the old one unread, and the
        /// property falls back to its default.
        /// </summary>
        private const string kInstallId = "InstallId";
        private const string kLastCrash = "LastCrash";
        private const string kRootOnReselect = "RootOnReselect";
        private const string kSendAnalytics = "SendAnalytics";
        private const string kSendCrashReports = "SendCrashReports";
        private const string kPreferredSubnet = "PreferredSubnet";
        private const string kEmail = "Email";
        private const string kForename = "Forename";
        private const string kSurname = "Surname";
        private const string kComment = "Comment";
        private const string kLastAcknowledgedCampaign = "LastAcknowledgedCampaign";
        private const string kAutoLockPreference = "AutoLockPreference";
        private const string kUpnpLayoutPreference = "UpnpLayoutPreference";
        private const string kdefaultPlayModePreference = "DefaultPlayModePreference";
        private const string kAppAppearancePreference = "AppAppearancePreference";
        private const string kPhysicalVolumeButtonsControlDSMVolume = "PhysicalVolumeButtonsControlDSMVolume";

        /// <summary>
        /// Backing store supplied by the caller; every property read and write goes to it.
        /// </summary>
        private readonly ISettings settings;

        public ApplicationSettings(ISettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Defaults to true when the key has never been written. SendCrashReports and SendAnalytics
        /// do the same, so these three start enabled on a fresh store.
        /// </summary>
        public bool RootOnReselect
        {
            get => settings.GetValueOrDefault(kRootOnReselect, true);
            set => settings.AddOrUpdateValue(kRootOnReselect, value);
        }

        /// <summary>
        /// Empty string until something sets it; ToState does not read it.
        /// </summary>
        public string InstallId
        {
            get => settings.GetValueOrDefault(kInstallId, string.Empty);
            set => settings.AddOrUpdateValue(kInstallId, value);
        }

        public bool SendCrashReports
        {
            get => settings.GetValueOrDefault(kSendCrashReports, true);
            set => settings.AddOrUpdateValue(kSendCrashReports, value);
        }

        public bool SendAnalytics
        {
            get => settings.GetValueOrDefault(kSendAnalytics, true);
            set => settings.AddOrUpdateValue(kSendAnalytics, value);
        }

        /// <summary>
        /// Starts false on a fresh store, unlike the three flags above.
        /// </summary>
        public bool PhysicalVolumeButtonsControlDSMVolume
        {
            get => settings.GetValueOrDefault(kPhysicalVolumeButtonsControlDSMVolume, false);
            set => settings.AddOrUpdateValue(kPhysicalVolumeButtonsControlDSMVolume, value);
        }

        /// <summary>
        /// When nothing is stored, each read returns a newly constructed SubnetState, so two reads
        /// on an empty store give two separate objects.
        /// </summary>
        public SubnetState PreferredSubnet
        {
            get => settings.GetValueOrDefault(kPreferredSubnet, new SubnetState());
            set => settings.AddOrUpdateValue(kPreferredSubnet, value);
        }

        public string Email
        {
            get => settings.GetValueOrDefault(kEmail, string.Empty);
            set => settings.AddOrUpdateValue(kEmail, value);
        }

        public string Forename
        {
            get => settings.GetValueOrDefault(kForename, string.Empty);
            set => settings.AddOrUpdateValue(kForename, value);
        }

        public string Surname
        {
            get => settings.GetValueOrDefault(kSurname, string.Empty);
            set => settings.AddOrUpdateValue(kSurname, value);
        }

        public string Comment
        {
            get => settings.GetValueOrDefault(kComment, string.Empty);
            set => settings.AddOrUpdateValue(kComment, value);
        }

        /// <summary>
        /// The four enum preferences from here on default to Always, Automatic, PlayNow and
        /// Automatic respectively.
        /// </summary>
        public EAutoLockPreference AutoLockPreference
        {
            get => settings.GetValueOrDefault(kAutoLockPreference, EAutoLockPreference.Always);
            set => settings.AddOrUpdateValue(kAutoLockPreference, value);
        }

        public EAdaptiveLayoutPreference UpnpLayoutPreference
        {
            get => settings.GetValueOrDefault(kUpnpLayoutPreference, EAdaptiveLayoutPreference.Automatic);
            set => settings.AddOrUpdateValue(kUpnpLayoutPreference, value);
        }

        public EDefaultPlayModePreference DefaultPlayModePreference
        {
            get => settings.GetValueOrDefault(kdefaultPlayModePreference, EDefaultPlayModePreference.PlayNow);
            set => settings.AddOrUpdateValue(kdefaultPlayModePreference, value);
        }

        public EAppAppearancePreference AppAppearancePreference
        {
            get => settings.GetValueOrDefault(kAppAppearancePreference, EAppAppearancePreference.Automatic);
            set => settings.AddOrUpdateValue(kAppAppearancePreference, value);
        }

        /// <summary>
        /// Reads DateTime.MinValue until a time is stored; ToState does not include it.
        /// </summary>
        public DateTime LastCrashDateTime
        {
            get => settings.GetValueOrDefault(kLastCrash, DateTime.MinValue);
            set => settings.AddOrUpdateValue(kLastCrash, value);
        }

        /// <summary>
        /// Zero until written; ToState passes it into the newsfeed state.
        /// </summary>
        public uint LastAcknowledgedCampaign
        {
            get => settings.GetValueOrDefault(kLastAcknowledgedCampaign, default(uint));
            set => settings.AddOrUpdateValue(kLastAcknowledgedCampaign, value);
        }

        public SettingsState ToState()
        {
            // Stored values fill the three flags, the physical-buttons flag, the four enum
            // preferences, the preferred subnet and the Email, Forename, Surname and Comment
            // fields. VerboseImageLogging starts false and the subnet list and newsfeed articles
            // start empty. The current subnet is a new SubnetState, and CurrentIP is
            // uint.MaxValue, the same values the reducer's PrepareForStartup sets. Navigation
            // starts as ComponentNavigationState.Empty, and the HttpServerPort slot gets 4001. The
            // TorneLio state takes the four contact strings followed by three false flags and
            // three empty strings.
            return new SettingsState(RootOnReselect, SendCrashReports, SendAnalytics, false, PhysicalVolumeButtonsControlDSMVolume, AutoLockPreference, UpnpLayoutPreference, DefaultPlayModePreference, AppAppearancePreference, new SubnetState[0], PreferredSubnet, new SubnetState(), new AppUpdate.Store.AppUpdateState(), uint.MaxValue, new TorneLio.Store.TorneLioState(Email, Forename, Surname, Comment, false, false, false, string.Empty, string.Empty, string.Empty), new Newsfeed.Store.NewsfeedState(new Newsfeed.Store.NewsArticleState[0], LastAcknowledgedCampaign), new About.Store.AboutState(), Navigation.Store.ComponentNavigationState.Empty, 4001u);
        }
    }
}
