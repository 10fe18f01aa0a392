using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using MvvmCross.Commands;
using MvvmCross.ViewModels;

using CyreTro.Os.App;

using Redux;

using StreamingService;

using Core.Common;

using meldaTo;

using bravarex.Core.Navigation;

using bravarex.Core.Account.Store;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.Browse.RadioPresets.Store;
using bravarex.Core.Browse.RadioPresets.ViewModels;
using bravarex.Core.Browse.Store;

namespace bravarex.Core.Browse.ViewModels.MediaEndpointCells
{
    /// <summary>
    /// ViewModel implementation for the internet radio MediaEndpointCells. The radio endpoint id
    /// is meant to represent only a source of radio tuner presets configured in the user's app.
    /// Aside from the control items in this list e.g Configure/Delete, the items in this endpoint
    /// are meant to used individually as media presets in the main list. 
    /// </summary>
    class RadioPresetsCellViewModel : MediaEndpointCellViewModelBase, IRadioPresetsCellViewModel
    {
        /// <summary>
        /// Shown as the title whenever the radio presets state has no configured source name,
        /// including an empty one.
        /// </summary>
        internal const string kDefaultName = "Radio";

        /// <summary>
        /// Create a new media endpoint item. This class does the interfacing between frontend and domain
        /// objects.
        /// </summary>
        /// <param name="store">Store to track/change app state</param>
        /// <param name="navigationService">Navigation service for routing</param>
        /// <param name="log">Log for debugging purposes</param>
        /// <param name="textProvider">Textprovider for localisation</param>
        public RadioPresetsCellViewModel(
            IStore<AppState> store,
            INavigationService navigationService,
            ILog log,
            ILocalisedTextProvider textProvider) :
            base("radio", store, navigationService, log, textProvider)
        {
            // Using the special uri system for custom artwork.
            Artwork = SpecialUri.MakeSpecialUri(EndpointId);

            // Radio presets need no login, so the authenticate command is never offered.
            RequiresAuthentication = false;
        }
        /// <summary>
        /// Subscribe to changes in the state of the radio presets for the user. This should update
        /// as soon as the user accesses the radio endpoint for the first time per session.
        /// The view model gets a reference to the displayed source name.
        /// </summary>
        /// <returns>Subscription disposable</returns>
        protected override IDisposable CreateViewModelUpdateSubscription()
        {
            // This one subscription drives title, availability and configured state, which is why
            // the separate configured and availability subscriptions below return null.
            // DistinctUntilChanged only skips a repeated RadioPresetsState under the state type's
            // own equality.
            return store
                .Select(state => state.Browse.RadioPresetsState)
                .DistinctUntilChanged()
                .Subscribe(radioPresetState =>
                    UpdateViewModelSafely("ViewModelUpdateSubscription", () =>
                {
                    // Update the displayed source name or revert to default name.
                    string name = !string.IsNullOrEmpty(radioPresetState.ConfiguredSourceName) ?
                                                        radioPresetState.ConfiguredSourceName : kDefaultName;

                    Title = name;
                    // Any status other than Available, including one not yet reported, leaves the
                    // cell unavailable.
                    IsAvailable = radioPresetState.CurrentStatus == ERadioPresetStatus.Available;
                    IsConfigured = radioPresetState.Configured;
                }
            ));
        }

        protected override IDisposable CreateConfiguredSubscription()
        {
            // Intentionally empty
            return null;
        }

        protected override IDisposable CreateAvailabilitySubscription()
        {
            // Intentionally empty
            return null;
        }

        public override IMvxCommand CreateCommandAuthenticate()
        {
            // Intentionally empty
            return null;
        }

        public override IMvxCommand CreateCommandConfigure()
        {
            // Configure is only enabled while not configured; Delete below uses the opposite
            // predicate, so at most one of the two is enabled.
            return new MvxCommand(
                 () => Dispatch(new RadioPresetsConfigure())
                ,
                // Update predicate
                () => !IsConfigured
            );
        }

        public override IMvxCommand CreateCommandDelete()
        {
            return new MvxCommand(
                 () => Dispatch(new RadioPresetsUnconfigure())
                ,
                // Update predicate
                () => IsConfigured
            );
        }


    }

    /// <summary>
    /// View Model for the Cloud Playlists supported endpoint.
    /// </summary>
    class CloudPlaylistsCellViewModel : MediaEndpointCellViewModelBase, ICloudPlaylistsCellViewModel
    {
        /// <summary>
        /// Fixed service name for Playlists
        /// </summary>
        internal const string kServiceComment = "My Playlists";

        /// <summary>
        /// Create a new media endpoint item. This class does the interfacing between frontend and domain
        /// objects.
        /// </summary>
        /// <param name="store">Store to track/change app state</param>
        /// <param name="navigationService">Navigation service for routing</param>
        /// <param name="log">Log for debugging purposes</param>
        /// <param name="textProvider">Textprovider for localisation</param>
        public CloudPlaylistsCellViewModel(
            IStore<AppState> store,
            INavigationService navigationService,
            ILog log,
            ILocalisedTextProvider textProvider) :
            base(global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId, store, navigationService, log, textProvider)
        {
            // The localised text is fixed at construction; a language change later does not update
            // this title.
            Title = this.textProvider.Text("CloudPlaylists", kServiceComment);
            Artwork = SpecialUri.MakeSpecialUri(EndpointId);
            // Set once and never cleared, because this cell has neither an update nor an
            // availability subscription.
            IsAvailable = true;
        }

        /// <summary>
        /// Playlists can never become unavailable, return null
        /// </summary>
        /// <returns>Null disposable</returns>
        protected override IDisposable CreateViewModelUpdateSubscription()
        {
            return null;
        }

        protected override IDisposable CreateAvailabilitySubscription()
        {
            return null;
        }

        protected override IDisposable CreateAuthenticationSubscription()
        {
            // Login state follows only the account access token: a null or empty token means the
            // user must log in before playlists can be configured.
            return store
                .Select(state => state.Account.LinnAccount)
                .DistinctUntilChanged()
                .Subscribe(accountState =>
                    UpdateViewModelSafely("AuthenticationSubscription", () =>
                    {
                        RequiresAuthentication = String.IsNullOrEmpty(accountState.AccessToken);
                    }
                ));
        }

        public override IMvxCommand CreateCommandDelete()
        {
            return new MvxCommand(
                () => Dispatch(new ConfiguredMediaEndpointRemove(EndpointId))
                ,
                // Update predicate
                () => IsConfigured
            );
        }

        public override IMvxCommand CreateCommandAuthenticate()
        {
            return new MvxCommand(
                () =>
                {
                    // The two flags ask the auth screen to configure playlists when it exits and
                    // record that the login began here, so after a successful login the user does
                    // not have to press Configure again.
                    var deepLink = $"auth?configure-playlists-on-exit={Boolean.TrueString}&loginFromPlaylists={Boolean.TrueString}&from-main-view=true";
                    // The root is reset to "More" before the auth route is pushed, so Back from
                    // the login screen returns to the More root rather than to this list.
                    this.navigationService.StartMultiNavigation()
                    .NavigateRoot("More")
                    .NavigateInto("More", "root")
                    .NavigateInto("More", deepLink)
                    .Complete();
                }
                ,
                () => RequiresAuthentication
            );
        }

        public override IMvxCommand CreateCommandConfigure()
        {
            // Configuring needs both an unconfigured endpoint and a logged-in account; while
            // RequiresAuthentication is true only the authenticate command is enabled.
            return new MvxCommand(
                () => Dispatch(new ConfiguredMediaEndpointAdd(EndpointId))
                ,
                // Update predicate
                () => !IsConfigured && !this.RequiresAuthentication
            );
        }

    }

    /// <summary>
    /// Default ViewModelCell implementation for MediaEndpoints, covers Songcast, Upnp Networking
    /// and announcements
    /// </summary>
    class MediaEndpointCellViewModel : MediaEndpointCellViewModelBase
    {
        /// <summary>
        /// Create a new media endpoint item. This class does the interfacing between frontend and domain
        /// objects.
        /// </summary>
        /// <param name="endpointId">Endpoint's OH uri/unique id</param>
        /// <param name="log">Log for debugging purposes</param>
        /// <param name="textProvider">Textprovider for localisation</param>
        public MediaEndpointCellViewModel(string endpointId,
            IStore<AppState> store,
            INavigationService navigationService,
            ILog log,
            ILocalisedTextProvider textProvider) :
            base(endpointId, store, navigationService, log, textProvider)
        {
        }

        public override IMvxCommand CreateCommandAuthenticate()
        {
            // Media endpoints don't require authentication
            return null;
        }

        public override IMvxCommand CreateCommandConfigure()
        {
            return new MvxCommand(
                () =>
                {
                    // The blacklist entry is removed before the add, so an endpoint deleted
                    // earlier this session can be added again.
                    Dispatch(new BrowseRemoveBlacklistedEndpoint(EndpointId));
                    Dispatch(new ConfiguredMediaEndpointAdd(EndpointId));
                }
                ,
                // Update predicate
                () => !IsConfigured
            );
        }

        public override IMvxCommand CreateCommandDelete()
        {
            return new MvxCommand(
                () =>
                {
                    // The remove is dispatched before the blacklist add, so the endpoint leaves
                    // the configured list first and then stays hidden until the blacklist is
                    // cleared.
                    Dispatch(new ConfiguredMediaEndpointRemove(EndpointId));
                    // NOTE:
                    // Media endpoints can't be removed long term from the phone. Add the endpoint to the blacklist only
                    // to preserve this illusion, the blacklist is cleared by the store between session.
                    // This isn't necessary for radio/playlists as there is no representation in the main list
                    // that won't invariably be picked up by the Closing Sweep.
                    Dispatch(new BrowseAddBlacklistedEndpoint(EndpointId));
                }
                ,
                () => IsConfigured
            );
        }
    }

    /// <summary>
    /// Media endpoint view model factory, enumerate the components that are owed a special, rich view.
    /// </summary>
    class MediaEndpointCellViewModelFactory
    {
        private readonly ILog log;
        private readonly IStore<AppState> store;
        private readonly ILocalisedTextProvider textProvider;
        private readonly INavigationService navigationService;

        // Used ONLY by streaming services
        private readonly Action<String> onStreamingServiceLogin;

        /// <summary>
        /// onStreamingServiceLogin is only passed to StreamingServiceCellViewModel; the other cells
        /// never receive it.
        /// </summary>
        internal MediaEndpointCellViewModelFactory(
            IStore<AppState> store,
            ILog log,
            INavigationService navigationService,
            ILocalisedTextProvider textProvider,
            // Exposes the media endpoint when logging into a
            // streaming service, otherwise, it wasn't identifiable downstream.
            Action<String> onStreamingServiceLogin)
        {
            this.log = log;
            this.store = store;
            this.textProvider = textProvider;
            this.navigationService = navigationService;
            this.onStreamingServiceLogin = onStreamingServiceLogin;
        }

        public IMediaEndpointCellViewModel CreateViewModelFor(String endpointId)
        {
            // Null or empty ids are rejected here so that they never become a generic cell.
            if (String.IsNullOrEmpty(endpointId))
                throw new ArgumentException("Must pass a non-empty/null id", nameof(endpointId));

            // Known ids get their own cell types; any id in kStreamingServiceIds gets a streaming
            // cell; every other non-empty id, including an unrecognised one, falls back to the
            // generic MediaEndpointCellViewModel.
            switch (endpointId)
            {
                case "radio":
                    return new RadioPresetsCellViewModel(store, navigationService, log, textProvider);
                case global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId:
                    return new CloudPlaylistsCellViewModel(store, navigationService, log, textProvider);
                case "spotify.connect":
                    return new SpotifyConnectCellViewModel(store, navigationService, log, textProvider);
                default:
                    if(Constants.kStreamingServiceIds.Contains(endpointId))
                    {
                        return new StreamingServiceCellViewModel(endpointId, onStreamingServiceLogin, store, navigationService, log, textProvider);
                    }
                    break;
            }

            return new MediaEndpointCellViewModel(endpointId, store, navigationService, log, textProvider);

        }

        public IReadOnlyList<IMediaEndpointCellViewModel> CreateViewModelForList(IReadOnlyList<String> endpointIds)
        {
            // The result keeps the input order, and duplicate ids yield separate cell instances. A
            // null list throws when its Count is read, and an empty id throws from
            // CreateViewModelFor, so no partial list is returned.
            List<IMediaEndpointCellViewModel> viewModelList = new List<IMediaEndpointCellViewModel>(endpointIds.Count);

            foreach (String endpointId in endpointIds)
            {
                viewModelList.Add(CreateViewModelFor(endpointId));
            }

            return viewModelList;
        }
    }

    internal class SpotifyConnectCellViewModel : MediaEndpointCellViewModelBase
    {
        private const string kServiceNameKey = "Spotify";
        private const string kServiceComment = "Spotify";
        public SpotifyConnectCellViewModel(
            IStore<AppState> store,
            INavigationService navigationService,
            ILog log,
            ILocalisedTextProvider textProvider) :
            base("spotify.connect", store, navigationService, log, textProvider)
        {
            Title = this.textProvider.Text(kServiceNameKey, kServiceComment);
            Artwork = "res:Service.Spotify.Hint";
            // Starts as available; the availability subscription then replaces this with what the
            // selected room reports.
            IsAvailable = true;
        }
        public override IMvxCommand CreateCommandConfigure()
        {
            return new MvxCommand(
                () => Dispatch(new ConfiguredMediaEndpointAdd(EndpointId))
                ,
                // Update predicate
                () => !IsConfigured && !this.RequiresAuthentication
            );
        }

        public override IMvxCommand CreateCommandDelete()
        {
            return new MvxCommand(
                () => Dispatch(new ConfiguredMediaEndpointRemove(EndpointId))
                ,
                () => IsConfigured
            );
        }

        protected override IDisposable CreateAvailabilitySubscription()
        {
            // Recomputed only when the selected room's SourceState changes. Spotify counts as
            // available if any source type, configured or unconfigured, is a Spotify type; an
            // empty room gives false.
            return store
                .DistinctUntilChanged(state => state.SelectedRoom.SourceState)
                .Subscribe(state =>
                    UpdateViewModelSafely("AvailabilitySubscription", () =>
                    {
                        // In addition to this, 1) the appropriate uri group must be
                        // Checked 2) the endpoint must be online, but at this point,
                        // it is called when the app is made aware the endpoint is online.
                        var availableSources = state.SelectedRoom.SourceState.Configured.Select(s => s.Type)
                                     .Concat(state.SelectedRoom.SourceState.Unconfigured.Select(s => s.Type));

                        var isSpotifyAvailable = availableSources.Any(s => SourceExtensions.IsSpotifySourceType(s));

                        IsAvailable = isSpotifyAvailable;
                    }
                ));
        }

        public override IMvxCommand CreateCommandAuthenticate()
        {
            return null;
        }
    }


    class StreamingServiceCellViewModel : MediaEndpointCellViewModelBase, IStreamingServiceCellViewModel
    {
        private readonly Action<String> onLogin;
        /// <summary>
        /// isLoggedOut, isEditing and supportsLogin are kept in fields because SetEditing must
        /// recompute HideLogoutAction without a fresh state snapshot.
        /// </summary>
        private bool isLoggedOut;
        private bool isEditing;
        private bool supportsLogin;

        public IMvxCommand CommandLogout { get; }

        public StreamingServiceCellViewModel(
            String serviceId,
            Action<String> onLogin,
            IStore<AppState> store,
            INavigationService navigationService,
            ILog log,
            ILocalisedTextProvider textProvider) :
            base(serviceId, store, navigationService, log, textProvider)
        {
            this.onLogin = onLogin;

            Title = StreamingServiceHelpers.GetServiceNameFromId(serviceId);

            Artwork = StreamingServiceHelpers.GetHintLogoForServiceId(serviceId);

            // Always true for streaming cells, so the authenticate command is always enabled;
            // whether the user is logged in is shown only through the logout action and the
            // subtitle.
            RequiresAuthentication = true;

            IsAvailable = true;

            // Logout starts hidden until the first state update for this service shows that it
            // supports login and is not offline.
            HideLogoutAction = true;

            CommandLogout = new MvxCommand(() => Dispatch(new StreamingServiceLogout(EndpointId)));
        }
        protected override IDisposable CreateViewModelUpdateSubscription()
        {
            return store
                .Select(state => state.Browse.StreamingServiceState)
                .DistinctUntilChanged()
                .Subscribe(serviceStates =>
                    UpdateViewModelSafely("ViewModelUpdateSubscription", () =>
                    {
                        StreamingServiceState serviceState = null;
                        // If the state has no entry for this id, every field keeps its previous
                        // value, including the initial hidden logout and the empty subtitle.
                        if(serviceStates.TryGetValue(EndpointId, out serviceState))
                        {
                            var serviceMessage = serviceState.StatusMessage;
                            // Offline states from, unsupported, not associated, disabled, login error, or unknown...
                            isLoggedOut = serviceState.ServiceState == StreamingService.EStreamingServiceState.Unsupported ||
                                          serviceState.ServiceState == StreamingService.EStreamingServiceState.NotAssociated ||
                                          serviceState.ServiceState == StreamingService.EStreamingServiceState.Disabled ||
                                          serviceState.ServiceState == StreamingService.EStreamingServiceState.UPLoginError ||
                                          serviceState.ServiceState == StreamingService.EStreamingServiceState.Unknown ||
                                          serviceState.ServiceState == StreamingService.EStreamingServiceState.OAuthLoginError;
                            // A None login method is treated as no login support, so logout
                            // stays hidden.
                            supportsLogin = serviceState.PreferredLoginMethod != StreamingService.EPreferredLoginMethod.None;

                            // Logout is shown only when login is supported, the service is online
                            // and the list is not being edited; SetEditing repeats this same
                            // expression and the two must stay in step.
                            HideLogoutAction = !supportsLogin || isLoggedOut || isEditing;

                            // The check runs after the general rule and can only add hiding
                            // through |=, never show logout again.
                            if (EndpointId == "deezer.com")
                            {
                                var loggedInNoUserStates = serviceState.ServiceState == StreamingService.EStreamingServiceState.OAuthLogin;

                                // Don't show terminate option for deezer when user is offline which can occur
                                // when user has not validated their email prior to login
                                HideLogoutAction |= loggedInNoUserStates;
                            }

                            // See if the service has updated the status message
                            Subtitle = String.IsNullOrEmpty(serviceMessage) ?
                                                                textProvider.Text("House.Waiting.Text", "Waiting for room...") :
                                                                serviceMessage;

                        }
                    }
                ));
        }

        /// <summary>
        /// Availability stays at the true set in the constructor.
        /// </summary>
        protected override IDisposable CreateAvailabilitySubscription()
        {
            // This viewmodel makes independent transitions, and has no absolute view
            // of its availability, so no need for this
            return null;
        }
        public override void SetEditing(bool editing)
        {
            base.SetEditing(editing);
            // The field is stored before recomputing so that the expression below sees the new
            // editing value.
            isEditing = editing;
            HideLogoutAction = !supportsLogin || isLoggedOut || isEditing;
        }
        public override IMvxCommand CreateCommandConfigure()
        {
            return new MvxCommand(
                () => Dispatch(new ConfiguredMediaEndpointAdd(EndpointId))
                ,
                // Update predicate
                () => !IsConfigured
            );
        }

        public override IMvxCommand CreateCommandDelete()
        {
            return new MvxCommand(
                () => Dispatch(new ConfiguredMediaEndpointRemove(EndpointId))
                ,
                // Update predicate
                () => IsConfigured
            );
        }

        public override IMvxCommand CreateCommandAuthenticate()
        {
            return new MvxCommand(
                () =>
                {
                    // Notify higher level
                    onLogin(EndpointId);
                }
                ,
                () => RequiresAuthentication
            );
        }
    }
}
