/*
 * Immutable root of the settings slice of app state. It holds user preferences, network subnet
 * details, the HTTP server port and nested states for app updates and other settings pages. The
 * parameterless constructor builds defaults from the class constants. The JSON constructor lets
 * Newtonsoft.Json restore every property from serialized data.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using bravarex.Core.Navigation.Store;
using bravarex.Core.Settings.AppUpdate.Store;
using bravarex.Core.Settings.About.Store;
using bravarex.Core.Settings.Newsfeed.Store;
using bravarex.Core.Settings.TorneLio.Store;
using CyreTro.Os.App;

namespace bravarex.Core.Settings.Store
{
	public class SettingsState
	{
		/// <summary>
		/// Defaults used by the parameterless constructor: crash reports, reselect-to-root and
		/// analytics start on, and volume-button control starts off.
		/// </summary>
		const bool kDefaultSendCrashReports = true;
		const bool kDefaultRootOnReselect = true;
		const bool kDefaultSendAnalytics = true;
		const bool kDefaultPhysicalVolumeButtonsControlDSMVolume = false;
		/// <summary>
		/// This is also the default for the JSON constructor's optional port argument, so a caller
		/// that omits the port gets 4001.
		/// </summary>
		const uint kHttpServerPort = 4001u;

		/// <summary>
		/// VerboseImageLogging is not assigned here, so it keeps the bool default of false.
		/// </summary>
		public SettingsState()
		{
			RootOnReselect = kDefaultRootOnReselect;
			HttpServerPort = kHttpServerPort;
			SendCrashReports = kDefaultSendCrashReports;
			SendAnalytics = kDefaultSendAnalytics;
			PhysicalVolumeButtonsControlDSMVolume = kDefaultPhysicalVolumeButtonsControlDSMVolume;

			CurrentIP = 0;
			AutoLockPreference = EAutoLockPreference.Always;
			UpnpLayoutPreference = EAdaptiveLayoutPreference.Automatic;
			DefaultPlayModePreference = EDefaultPlayModePreference.PlayNow;
			AppAppearancePreference = EAppAppearancePreference.Automatic;
			// Starts with no known subnets and with empty preferred and current subnets, each of
			// which has value 0 and an empty name.
			Subnets = new List<SubnetState>();
			PreferredSubnet = new SubnetState();
			CurrentSubnet = new SubnetState();
			AppUpdate = new AppUpdateState();
			TorneLio = new bravarex.Core.Settings.TorneLio.Store.TorneLioState();
			Newsfeed = new bravarex.Core.Settings.Newsfeed.Store.NewsfeedState();
			About = new bravarex.Core.Settings.About.Store.AboutState();
			NavigationState = ComponentNavigationState.Empty;
		}

		/// <summary>
		/// Arguments are stored as given, with no null checks and no copying, so Subnets keeps the
		/// caller's own sequence.
		/// </summary>
		[JsonConstructor]
		public SettingsState(
			bool rootOnReselect,
			bool sendCrashReports,
			bool sendAnalytics,
			bool verboseImageLogging,
			bool physicalVolumeButtonsControlDSMVolume,
			EAutoLockPreference autoLockPreference,
			EAdaptiveLayoutPreference upnpLayoutPreference,
			EDefaultPlayModePreference defaultPlayModePreference,
			EAppAppearancePreference appAppearancePreference,
			IEnumerable<SubnetState> subnets,
			SubnetState preferredSubnet,
			SubnetState currentSubnet,
			AppUpdateState appUpdate,
			uint currentIP,
			TorneLioState torneLio,
			NewsfeedState newsfeed,
			AboutState about,
			ComponentNavigationState navigationState,
			uint httpServerPort = kHttpServerPort)
		{
			RootOnReselect = rootOnReselect;
			HttpServerPort = httpServerPort;
			SendAnalytics = sendAnalytics;
			SendCrashReports = sendCrashReports;
			VerboseImageLogging = verboseImageLogging;
			PhysicalVolumeButtonsControlDSMVolume = physicalVolumeButtonsControlDSMVolume;
			Subnets = subnets;
			PreferredSubnet = preferredSubnet;
			CurrentSubnet = currentSubnet;
			CurrentIP = currentIP;
			AppUpdate = appUpdate;
			TorneLio = torneLio;
			Newsfeed = newsfeed;
			About = about;
			AutoLockPreference = autoLockPreference;
			UpnpLayoutPreference = upnpLayoutPreference;
			DefaultPlayModePreference = defaultPlayModePreference;
			AppAppearancePreference = appAppearancePreference;
			NavigationState = navigationState;
		}

		public uint BadgeCount { get; }
		public uint HttpServerPort { get; }
		public bool RootOnReselect { get; }
		public bool SendAnalytics { get; }
		public bool SendCrashReports { get; }
		public bool VerboseImageLogging { get; }
		public bool PhysicalVolumeButtonsControlDSMVolume { get; }
		public EAutoLockPreference AutoLockPreference { get; }
		public EAdaptiveLayoutPreference UpnpLayoutPreference { get; }
		public EDefaultPlayModePreference DefaultPlayModePreference { get; }
		public EAppAppearancePreference AppAppearancePreference { get; }
		public SubnetState PreferredSubnet { get; }
		public SubnetState CurrentSubnet { get; }
		public uint CurrentIP { get; }
		/// <summary>
		/// Exposed only as IEnumerable, so consumers can enumerate it but not index or add to it.
		/// The default is an empty List.
		/// </summary>
		public IEnumerable<SubnetState> Subnets { get; }
		public AppUpdateState AppUpdate { get; }
		public TorneLioState TorneLio { get; }
		public NewsfeedState Newsfeed { get; }
		public AboutState About { get; }
		public ComponentNavigationState NavigationState { get; }
	}
}
