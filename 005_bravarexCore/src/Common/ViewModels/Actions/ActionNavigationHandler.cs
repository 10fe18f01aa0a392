/*
 * Turns navigation requests into prepared view models for action-related pages, along with the
 * modal settings for presenting them. TryHandleMetadataNavigation handles metadata requests whose
 * special type is an actions type and builds either an ActionsViewModel or a
 * PinsSelectionViewModel. TryHandleRouteNavigation matches the segment path against the auth,
 * add-to-playlist and modify-playlist-details routes and reads their arguments from the query.
 * Each handled case configures the bundle builder through a virtual method, builds parameters
 * stamped with HandlerKey and the full route segment, calls Prepare on a new view model and
 * returns true. Anything unmatched yields false and a null view model.
 */
using System;
using bravarex.Core.Common.ViewModels.AddToPlaylist;
using bravarex.Core.Common.ViewModels.PinsSelection;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using MvvmCross;
using MvvmCross.ViewModels;
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.Actions;

/// <summary>
/// HandlerKey and ModalSource are fixed per instance. The protected virtual Configure methods let a
/// subclass change presentation or parameter building without touching the routing checks.
/// </summary>
internal class ActionNavigationHandler : IActionNavigationHandler
{
    /// <summary>
    /// Route paths, compared against RouteSegmentDescription.Path with ordinal, case-sensitive
    /// string equality.
    /// </summary>
    public const string kAuthRoute = "auth";
    public const string kAddToPlaylistRoute = "addToPlaylist";
    public const string kModifyPlaylistDetailsRoute = "modifyPlaylistDetails";
    /// <summary>
    /// Query keys read by TryHandleRouteNavigation. As public constants they can also be used to
    /// build routes that this handler parses.
    /// </summary>
    public const string kReturnHandlerId = "return-handler";
    public const string kReturnRouteId = "return-route";
    /// <summary>
    /// Only the exact value "true" turns this flag on. "True" or "1" leave it off.
    /// </summary>
    public const string kConfigurePlaylists = "configure-playlists-on-exit";
    public const string kSnapshotSourceId = "ss";
    public const string kPlaylistID = "playlistID";
    public const string kPlaylistCurrentName = "currentName";
    public const string kPlaylistCurrentDescription = "currentDescription";
    public const string kMediaEndpointId = "mepId";
    public const string kPresetSourceId = "presetSrc";
    public const string kEndpointListId = "serviceList";

    /// <summary>
    /// handlerKey becomes the first, source-handler argument of every parameter object built here.
    /// modalSource becomes the first argument of each SetModal call.
    /// </summary>
    public ActionNavigationHandler(string handlerKey, string modalSource)
    {
        HandlerKey = handlerKey;
        ModalSource = modalSource;
    }

    protected string HandlerKey { get; }
    protected string ModalSource { get; }

    /// <summary>
    /// Returns false with a null view model unless navigationInfo carries an actions-type special
    /// navigation. segmentDescription is not read on this path.
    /// </summary>
    public bool TryHandleMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription,
        NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder,
        out IMvxViewModel viewModelToShow)
    {
        // If this a special datum for actions navigation, strap up an action viewmodel.
        if (navigationInfo.SpecialNavigationType.IsActions())
        {
            // ShowActions is tested before pins selection, so it takes precedence if both tests
            // would hold.
            if (navigationInfo.SpecialNavigationType == ESpecialNavigationType.ShowActions)
            {
                // Actions are presented as a Page modal with a vertical cover transition.
                ConfigureActionsPresentationBundle(bundleBuilder);

                // Datum or preset parameters are chosen by whether navigationInfo has a non-empty
                // media endpoint id.
                var viewModelParams = ConfigureActionsViewModelParams(fullRouteSegment, navigationInfo);
                Do.Assert(viewModelParams != null, "ActionsViewModelParams are null. Navigation info was not correctly filled.");

                var actionsViewModel = new ActionsViewModel();
                actionsViewModel.Prepare(viewModelParams);

                viewModelToShow = actionsViewModel;

                return true;
            }

            if (navigationInfo.SpecialNavigationType.IsPinsSelection())
            {
                ConfigurePinsSelectionPresentationBundle(bundleBuilder);

                var viewModelParams = ConfigurePinsSelectionViewModelParams(fullRouteSegment, navigationInfo);
                Do.Assert(viewModelParams != null, "PinsSelectionViewModelParams are null. Has the navigationInfo been correctly constructed?");

                var pinViewModel = new PinsSelectionViewModel();
                pinViewModel.Prepare(viewModelParams);

                viewModelToShow = pinViewModel;

                return true;
            }

            // Reached only for an actions-type request that is neither ShowActions nor pins
            // selection. If this call returns, control falls through to the false return below.
            Do.Assert(false, "Attempting to navigate as an action with an unknown type.");
        }

        viewModelToShow = null;
        return false;
    }

    public bool TryHandleRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription,
        PresentationBundleBuilder bundleBuilder, out IMvxViewModel viewModelToShow)
    {
        // Path selects the route; Query supplies its named arguments.
        var path = segmentDescription.Path;
        var query = segmentDescription.Query;

        if (path == kAuthRoute)
        {
            // ContainsKey guards the indexer, so a missing flag means false. For example,
            // configure-playlists-on-exit=true gives true, while =TRUE gives false.
            var shouldConfigurePlaylists = query.ContainsKey(kConfigurePlaylists) &&
                                           query[kConfigurePlaylists] == "true";
            // Return route and handler are optional and stay null when absent. They are handed to
            // the auth view model so it knows where to go afterwards.
            var returnRouteId = query.TryGetValue(kReturnRouteId, out var id) ? id : null;
            var returnHandlerId = query.TryGetValue(kReturnHandlerId, out var key) ? key : null;

            // Each request gets a fresh 32-character hex token; the "N" format has no hyphens. The
            // same value goes into the auth URL and into CrsfToken.
            var crsf = Guid.NewGuid().ToString("N");

            // The beta choice comes from the current state of the IoC-resolved store. It picks
            // both the auth URL builder and the redirect address.
            var isBetaEnabled = AppStateExtensions.IsConfiguredToUseBetaEndpoints(Mvx.IoCProvider.Resolve<Redux.IStore<AppState>>().GetState());

            var viewModelParams = new Account.ViewModels.AuthViewModelParams(HandlerKey, fullRouteSegment)
            {
                AuthUrl = isBetaEnabled ? Account.AccountManager.CreateBetaAuthUrl(crsf) : Account.AccountManager.CreateAuthUrl(crsf),
                RedirectUrl = isBetaEnabled ? "https://auth-beta.example/signin-oidc" : "https://auth.example/signin-oidc",
                CrsfToken = crsf,
                ReturnRoute = returnRouteId,
                ReturnRouteHandler = returnHandlerId,
                ConfigurePlaylistsOnSuccess = shouldConfigurePlaylists,
                IsPresentedFromMainView = false
            };

            // We currently only support the Auth flow as a modal.
            bundleBuilder.SetModal(ModalSource, "Page", "");

            var authViewModel = new Account.ViewModels.AuthViewModel();
            authViewModel.Prepare(viewModelParams);
            viewModelToShow = authViewModel;

            return true;
        }

        if (path == kAddToPlaylistRoute)
        {
            // The service list and snapshot id are read with the indexer, unlike the two
            // TryGetValue keys below, so they are treated as required.
            var endpoints = query[kEndpointListId];
            var snapshotId = query[kSnapshotSourceId];

            query.TryGetValue(kPresetSourceId, out var presetSource);
            query.TryGetValue(kMediaEndpointId, out var mediaEndpoint);

            var hasPresetSource = !string.IsNullOrEmpty(presetSource);
            var hasEndpointId = !string.IsNullOrEmpty(mediaEndpoint);

            // Exactly one of presetSrc or mepId is expected. Both present or both missing fail
            // this check, because true ^ true and false ^ false are both false.
            Do.Assert(hasPresetSource ^ hasEndpointId, "No preset source or endpointId provided.");

            // A comma-separated list such as "a,b" becomes ["a","b"]. A single "a" becomes a
            // one-element array.
            var endpointArray = endpoints.Contains(',') ? endpoints.Split(',') : [endpoints];

            // Uses the same playlist-selection modal configuration as the modify-details route.
            ConfigurePlaylistSelectionPresentationBundle(bundleBuilder);

            var viewModelParams = new AddToPlaylistViewModelParams(HandlerKey, fullRouteSegment, snapshotId,
                mediaEndpoint, presetSource, endpointArray);

            var viewModel = new AddToPlaylistViewModel(null, null);

            viewModel.Prepare(viewModelParams);
            viewModelToShow = viewModel;

            return true;
        }

        if (path == kModifyPlaylistDetailsRoute)
        {
            string playlistId;
            string playlistCurrentName;
            string playlistCurrentDescription;
            string mediaEndpoint;

            try
            {
                // All four values come from the query indexer. Any exception it raises is rethrown
                // to the caller, so no view model is built.
                mediaEndpoint = query[kMediaEndpointId];

                playlistId = query[kPlaylistID];
                playlistCurrentName = query[kPlaylistCurrentName];
                playlistCurrentDescription = query[kPlaylistCurrentDescription];
            }
            catch (Exception e)
            {
                throw e;
            }


            ConfigurePlaylistSelectionPresentationBundle(bundleBuilder);

            var viewModelParams = new ModifyPlaylistMetadata.ModifyPlaylistMetadataViewModelParams(HandlerKey, fullRouteSegment, mediaEndpoint, playlistId, playlistCurrentName, playlistCurrentDescription);

            var viewModel = new ModifyPlaylistMetadata.ModifyPlaylistMetadataViewModel();

            viewModel.Prepare(viewModelParams);
            viewModelToShow = viewModel;

            return true;
        }

        // Any other path is not handled here: the view model is null and the result is false.
        viewModelToShow = null;

        return false;
    }

    /// <summary>
    /// Every presentation configurer opens a Page modal from ModalSource; only this one adds the
    /// CoverVertical transition.
    /// </summary>
    protected virtual void ConfigureActionsPresentationBundle(PresentationBundleBuilder builder)
    {
        builder.SetModal(ModalSource, "Page", "");
        builder.SetModalTransition("CoverVertical");
    }

    protected virtual void ConfigurePinsSelectionPresentationBundle(PresentationBundleBuilder builder)
    {
        builder.SetModal(ModalSource, "Page", "");
    }

    protected virtual void ConfigurePlaylistSelectionPresentationBundle(PresentationBundleBuilder builder)
    {
        builder.SetModal(ModalSource, "Page", "");
    }

    /// <summary>
    /// A non-empty MediaEndpointId selects datum parameters, with navigationInfo.Datum as the
    /// parent. Otherwise preset parameters carry PresetSource, and the datum is ignored.
    /// </summary>
    protected virtual IActionsViewModelParams ConfigureActionsViewModelParams(string segment,
        NavigateMetadataInformation navigationInfo)
    {
        var hasMediaEndpoint = !string.IsNullOrEmpty(navigationInfo.MediaEndpointId);

        var datum = navigationInfo.Datum;

        if (hasMediaEndpoint)
        {
            // This five-argument overload leaves PinnableDatum null.
            return new DatumActionsViewModelParams(HandlerKey, segment, navigationInfo.SnapshotSourceId,
                navigationInfo.MediaEndpointId, datum);
        }
        else
        {
            return new PresetActionsViewModelParams(HandlerKey, segment, navigationInfo.SnapshotSourceId,
                navigationInfo.PresetSource);
        }
    }

    /// <summary>
    /// A null Datum means the request concerns a preset, so the Preset and PresetSource overload is
    /// used. Otherwise the datum and its media endpoint id are passed.
    /// </summary>
    protected virtual PinsSelectionViewModelParams ConfigurePinsSelectionViewModelParams(string segment, 
        NavigateMetadataInformation navigationInfo)
    {
        if (navigationInfo.Datum == null)
        {
            return new PinsSelectionViewModelParams(HandlerKey, segment, navigationInfo.Preset, navigationInfo.PresetSource);
        }
        else
        {
            return new PinsSelectionViewModelParams(HandlerKey, segment, navigationInfo.Datum, navigationInfo.MediaEndpointId);
        }
    }
}
