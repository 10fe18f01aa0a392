using bravarex.Core.Queue;

namespace bravarex.Core
{
    /// <summary>
    /// Base toggle values. Each is virtual so a subclass can override it, and Current picks the set
    /// in use.
    /// </summary>
    public class FeatureToggles
    {
        /// <summary>
        /// This flag controls whether we will attempt a final validation (and fall back if the
        /// desired mode is unsupported) after having selected a group of pins to invoke.
        /// We currently are unable to validate group pin support until the group has been created,
        /// and at that point the device is already up and running our media and it can be alarming/annoying for
        /// the user to get media switched on them.
        /// Dev's Notes: The issue seems unavoidable with two notable triggers being:
        /// binaural pin groups appearing to download +our+ media before trying the group until an error, and/or,
        /// hybrid pin groups that are group-capable but the mode only being supported by one of the devices from the
        /// spotify connect side.
        /// We should take another pass over usages of tryingg to get pins into groups after the group has already been
        /// created for the user, once we figure out the device support we should be capable of revisiting this and
        /// figure a neater way to preload necessary modes.
        /// </summary>
        public virtual bool SkipPinsSupportedModesCheck => false;
        public virtual bool AccountPinsEnabled => false;
        public virtual bool ShouldAutoSelectFirstRoomIfCurrentIsEmpty => true;
        public virtual bool DeviceUpdateBackendEnabled => true;
        public virtual bool DeviceConfigurationBackendEnabled => true;
        public virtual bool AnalyticsEnabled => false;

        public virtual bool CrashReportingEnabled => true;

        public virtual bool UpdateManagerEnabled => true;

        public virtual bool NewsFeedEnabled => true;
        public virtual bool EnableNcsi => true;
        public virtual bool InjectorsEnabled => true;
        /// <summary>
        /// Follows InjectorsEnabled unless a subclass overrides it directly.
        /// </summary>
        public virtual bool ProductInjectorEnabled => InjectorsEnabled;  // For further refinement of which injectors to enable
        public virtual bool ContentDirectoryInjectorEnabled => InjectorsEnabled;
        public virtual bool StatePersistanceEnabled => true;
        public virtual bool StoreDiagnosticsEnabled => true;
        public virtual bool RatingPromptEnabled => true;
        public virtual bool ReviewPromptEnabled => false;
        public virtual bool RegistrationPromptEnabled => true;
        public virtual bool UseTestDataForDeviceRegistration => false;
        public virtual bool ProductRegistrationEnabled => true;

        /// <summary>
        /// Settable at run time, but code that has already read a toggle does not see the change.
        /// </summary>
        public static FeatureToggles Current { get; set; } = new ReleaseFeatureToggles();

        public static class CloudFeatures
        {
            /// <summary>
            /// Cloud feature name checked against the account's enabled features to choose the beta
            /// endpoint.
            /// </summary>
            public const string kPeldevioBetaEndpoint = "peldevio_beta_endpoint";
        }
    }
    
    /// <summary>
    /// Release values. It differs from the base only in turning analytics on and store diagnostics
    /// off. Toggles not overridden here, such as the injector ones and registration prompt, keep
    /// the base value.
    /// </summary>
    public class ReleaseFeatureToggles : FeatureToggles
    {
        public override bool SkipPinsSupportedModesCheck => false;
        public override bool AccountPinsEnabled => false;
        public override bool ShouldAutoSelectFirstRoomIfCurrentIsEmpty => true;
        public override bool DeviceUpdateBackendEnabled => true;
        public override bool DeviceConfigurationBackendEnabled => true;
        public override bool AnalyticsEnabled => true;
        public override bool CrashReportingEnabled => true;
        public override bool UpdateManagerEnabled => true;
        public override bool NewsFeedEnabled => true;
        public override bool EnableNcsi => true;
        public override bool InjectorsEnabled => true;
        public override bool StatePersistanceEnabled => true;
        public override bool StoreDiagnosticsEnabled => false;
        public override bool RatingPromptEnabled => true;
        public override bool ReviewPromptEnabled => false;
        public override bool ProductRegistrationEnabled => true;
    }
}
