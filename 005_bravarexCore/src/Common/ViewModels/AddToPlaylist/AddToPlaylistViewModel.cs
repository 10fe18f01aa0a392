/*
 * Reads a stored snapshot of the chosen items and turns it into the list of items to add to a
 * playlist, then offers one ServiceViewModel per target endpoint id. If a preset source is given,
 * the snapshot is read as presets and used as is; otherwise it is read as datums, which a track
 * collector expands into playable tracks, up to 1000 of them. Progress and outcome are reported
 * through StateText and the (last, current) CollectionState pair. Add and create-new requests are
 * ignored until the state is CollectionComplete, then dispatch a store action built from
 * itemsToAdd and close the actions view. Dispose cancels pending reads and collection and clears
 * the snapshot.
 */
namespace bravarex.Core.Common.ViewModels.AddToPlaylist;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using CyreTro.Os.App;
using StreamingService;
using bravarex.Core.Browse;
using bravarex.Core.Browse.Store;
using bravarex.Core.Common.ViewModels.Actions;
using bravarex.Core.Common.ViewModels.Actions.Model;
using bravarex.Core.Navigation;
using bravarex.Core.Support.Extensions;

/// <summary>Responsible for displaying all the streaming services with their playlist options. Also handles the track collection and login/create new actions.</summary>
public class AddToPlaylistViewModel : BravarexViewModelBase<IAddToPlaylistViewModeParams>, IAddToPlaylistViewModel, ServiceViewModel.IHost
{
    private readonly ITagManager tagManager;
    private readonly IWatchableThread thread;
    private readonly ITrackCollector trackCollector;
    /// <summary>
    /// Shared result list: filled by the preset read or by track expansion, and handed by reference
    /// to the dispatched add and create actions.
    /// </summary>
    private readonly List<IMediaMetadata> itemsToAdd;
    private readonly IActionsSnapshotManager actionsSnapshotManager;
    private readonly IMediaEndpointPlaylistManager playlistManager;
    /// <summary>
    /// Cancelled in Dispose, so snapshot reads, track collection and their continuations stop once
    /// the view model goes away.
    /// </summary>
    private readonly CancellationTokenSource cancellationTokenSource;

    /// <summary>Maximum number of tracks that will be collected from an album, playlist or radio station.</summary>
    private const uint kMaxTracks = 1000;

    private const string CloudEndpointId = global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId;

    /// <summary>
    /// Filled in step with serviceViewModels, one entry each per endpoint id and in the same order.
    /// </summary>
    private readonly List<AvailableService> serviceDetails;
    private readonly List<ServiceViewModel> serviceViewModels;

    private IMediaMetadata itemToAdd;
    /// <summary>
    /// Holds the state that was current before the latest change, so the view can tell which
    /// transition just happened.
    /// </summary>
    private EAddToPlaylistCollectionState lastState;
    private EAddToPlaylistCollectionState currentState;
    private string stateText;

    /// <summary>Initializes a new instance of the <see cref="AddToPlaylistViewModel"/> class.</summary>
    /// <param name="trackCollector">Optional <see cref="ITrackCollector"/> implementation to use rather then creating a new one.</param>
    /// <param name="itemsToAdd">An existing <see cref="List{T}"/> to add the found items to.</param>
    /// <remarks>Used primarily for test cases to mock the track collector.</remarks>
    public AddToPlaylistViewModel(ITrackCollector trackCollector = null, List<IMediaMetadata> itemsToAdd = null)
        : base(null, null, null, null, null /* Used for testing only. */)
    {
        this.playlistManager = Mvx.IoCProvider.Resolve<IMediaEndpointPlaylistManager>();
        this.actionsSnapshotManager = Mvx.IoCProvider.Resolve<IActionsSnapshotManager>();
        this.tagManager = new TagManager();
        // Callers may pass their own list, so found items land in a list they can inspect.
        this.itemsToAdd = itemsToAdd ?? new List<IMediaMetadata>();

        this.serviceDetails = new List<AvailableService>(2);
        this.serviceViewModels = new List<ServiceViewModel>(2);

        // Starts as (Initial, Collecting), so add and create requests are ignored until a read or
        // collection completes.
        this.CollectionState = (EAddToPlaylistCollectionState.Initial, EAddToPlaylistCollectionState.Collecting);
        // Shows the progress text with a count of 0 before any collection has reported.
        this.OnTrackCollectionProgressChanged(0, 0);

        this.thread = Mvx.IoCProvider.Resolve<IWatchableThread>();
        // The default collector uses the cloud playlist policy with the kMaxTracks cap for every
        // target endpoint.
        this.trackCollector = trackCollector ?? new TrackCollector(this.thread, new CloudPlaylistTrackCollectorPolicy(this.tagManager, kMaxTracks));
        this.cancellationTokenSource = new CancellationTokenSource();

        this.CommandCloseActions = new MvxCommand(() =>
        {
            this.NavigationService.ClearOpenActions(this.SourceHandler);
        });

        // The PageTitle assignment is the only use of a localized title; the English text is the
        // fallback.
        this.PageTitle = this.textProvider.Text("Actions.AddToPlaylist.PageTitle", "Add to Playlist");
    }

    /// <inheritdoc cref="BravarexViewModelBase{TParameters}.OnInitialized"/>
    public override void OnInitialized()
    {
        var endpointIds = this.Parameters.EndpointIds;
        // Both checks are asserts: after them the code assumes a non-empty endpoint list and a
        // snapshot, and does not branch on their absence.
        Do.Assert(endpointIds != null && endpointIds.Count > 0, "No endpoint ids given.");
        var snapshot = this.actionsSnapshotManager.Fetch(this.Parameters.ItemSnapshotId);
        Do.Assert(snapshot != null, "No snapshot for the given id.");
        // A non-empty preset source selects the preset path even when ItemEndpointId is also set.
        if (!String.IsNullOrEmpty(this.Parameters.ItemPresetSource))
        {
            // NotOnCanceled plus the token means that after cancellation the continuation does not
            // run, so the state stays Collecting instead of turning into Failed or Complete.
            snapshot.ReadAsPresets(this.thread, this.cancellationTokenSource.Token).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    var ex = t.Exception.GetBaseException();
                    this.log.With(nameof(AddToPlaylistViewModel), nameof(OnInitialized)).Write("Failed to read snapshot as presets.", ex);
                    this.OnTrackCollectionFailed();
                    return;
                }

                // Presets are taken as they are with no expansion, and collection completes before
                // the service view models are built.
                this.itemsToAdd.AddRange(t.Result);
                this.OnTrackCollectionFinished(this.itemsToAdd.Count);
                this.ConstructServiceViewModels(endpointIds, this.itemsToAdd);
            }, this.cancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }
        else
        {
            snapshot.ReadAsDatums(this.thread, this.cancellationTokenSource.Token).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    var ex = t.Exception.GetBaseException();
                    this.log.With(nameof(AddToPlaylistViewModel), nameof(OnInitialized)).Write("Failed to read snapshot as datums.", ex);
                    this.OnTrackCollectionFailed();
                    return;
                }

                // Service view models are built from the raw datums before expansion, so each gets
                // the first unexpanded datum, while itemsToAdd is filled later by the collector.
                this.ConstructServiceViewModels(endpointIds, t.Result);
                this.ExpandItemsToTracks(t.Result);
            }, this.cancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }
    }

    /// <inheritdoc />
    public IMediaMetadata ItemToAdd
    {
        get => this.itemToAdd;
        private set => this.SetProperty(ref this.itemToAdd, value);
    }

    /// <inheritdoc />
    public IReadOnlyList<AvailableService> ServiceDetails => this.serviceDetails;

    /// <inheritdoc />
    public IReadOnlyList<IServiceViewModel> ServiceViewModels => this.serviceViewModels;

    /// <inheritdoc />
    public IMvxCommand CommandCloseActions { get; }

    /// <inheritdoc />
    public (EAddToPlaylistCollectionState LastState, EAddToPlaylistCollectionState CurrentState) CollectionState
    {
        // Returns both values together, e.g. (Collecting, CollectionComplete) after a successful
        // collection.
        get => (this.lastState, this.currentState);
        private set
        {
            this.lastState = value.LastState;
            this.currentState = value.CurrentState;
            // A single notification for the pair, because both fields change together.
            this.RaisePropertyChanged(nameof(this.CollectionState));
        }
    }

    /// <inheritdoc />
    public string StateText
    {
        get => this.stateText;
        private set => this.SetProperty(ref this.stateText, value);
    }

    /// <summary>Determines whether currently logged in for the service registered with <paramref name="endpointId"/>.</summary>
    /// <param name="endpointId">The service's endpoint id.</param>
    /// <param name="state">Current <see cref="AppState"/>.</param>
    /// <returns>true if logged in; false otherwise.</returns>
    public bool IsEndpointLoggedIn(string endpointId, AppState state)
    {
        // The cloud endpoint counts as logged in when it is listed as an available media endpoint;
        // streaming services count as logged in only when their service state is Available.
        return endpointId == CloudEndpointId
            ? state.Browse.AvailableMediaEndpoints.Contains(endpointId)
            : state.Browse.StreamingServiceState[endpointId].ServiceState == EStreamingServiceState.Available;
    }

    /// <inheritdoc />
    public (string Header, string Message, string Button) GetLoginMessages(string endpointId)
    {
        var header = this.textProvider.Text("AddToPlaylist.Login.Header", "Login");
        if (endpointId == CloudEndpointId)
        {
            var message = this.textProvider.Text("AddToPlaylist.Login.Kloud.Message", "Login to your Contoso account to create and access your saved playlists.");
            var button = this.textProvider.Text("AddToPlaylist.Login.Kloud.Button", "Login");

            return (header, message, button);
        }

        var name = StreamingServiceHelpers.GetServiceNameFromId(endpointId);
        // The service name fills both placeholders, the account name and the playlist owner.
        var ssMessage = String.Format(this.textProvider.Text("AddToPlaylist.Login.SS.Message", "Login to your {0} account to create and access your saved {1} playlists."), name, name);
        var ssButton = String.Format(this.textProvider.Text("AddToPlaylist.Login.SS.Button", "Login to {0}"), name);
        return (header, ssMessage, ssButton);
    }

    /// <inheritdoc />
    public (string CustomHeader, string CustomMessage) GetDefaultErrorMessage(string endpointId)
    {
        var customHeader = this.textProvider.Text("AddToPlaylist.Error.Header.Default", "Something went wrong");
        var customMessage = this.textProvider.Text("AddToPlaylist.Error.Message.Default", "Failed to load existing playlists. You can try again by swiping down.\n\nIf this problem persists, please contact our Helpline.");

        return (customHeader, customMessage);
    }

    /// <inheritdoc />
    public (string Header, string Message, string MessageDescription) GetDefaultCreateNewMessage(string endpointId)
    {
        var header = this.textProvider.Text("AddToPlaylist.CreateNew.Header.Default", "Create new playlist");
        var message = this.textProvider.Text("AddToPlaylist.CreateNew.NameMessage.Default", "Enter new playlist name");
        var descriptionMessage = this.textProvider.Text("AddToPlaylist.CreateNew.DescriptionMessage.Default", "Enter playlist description (optional)");

        return (header, message, descriptionMessage);
    }

    /// <inheritdoc />
    public void OnAddToRequested(string endpointId, IMediaDatum playlist)
    {
        // Ignores requests while collection is still running or has failed, so an action never
        // carries a partial list.
        if (this.currentState != EAddToPlaylistCollectionState.CollectionComplete)
        {
            return;
        }

        // With nothing to add, the view is closed and an info notification is shown instead of
        // dispatching an empty add.
        if (this.itemsToAdd.Count == 0)
        {
            this.CommandCloseActions.Execute();

            var notification = new global::Core.Common.Notifications.NotificationBuilder(
                this,
                this.textProvider.Text("Actions.AddToPlaylist.NoItems", "No playlist compatible items were found."),
                () => this.store,
                global::Core.Common.Notifications.ENotificationPriority.Info,
                global::Core.Common.Notifications.ENotificationOptions.None)
                .Build();

            Mvx.IoCProvider.Resolve<global::Core.Common.Notifications.INotificationManager>().ShowNotification(notification);
        }
        else
        {
            // The success text is formatted with the item count; the action gets the live
            // itemsToAdd list.
            var action = new AddToSingleAction(endpointId, playlist, this.itemsToAdd, String.Format(this.textProvider.Text("Actions.AddToPlaylist.Success", string.Empty), this.itemsToAdd.Count), this.textProvider.Text("Actions.AddToPlaylist.Failure", "Failed to add track(s) to playlist."));
            this.store.Dispatch(action);

            // Closes only after dispatching; what the action does next is left to the store.
            this.CommandCloseActions.Execute();
        }
    }

    /// <inheritdoc />
    public void OnLoginRequested(string endpointId)
    {
        // Open actions are cleared first in the same multi-navigation, so the login screen
        // replaces the actions view.
        var multiNavigation = this.NavigationService.StartMultiNavigation().ClearOpenActions(this.SourceHandler);
        if (endpointId == CloudEndpointId)
        {
            // Routes to the auth page under the More tab with flags that configure playlists and
            // return to the main view when it exits.
            var queryParams = $"configure-playlists-on-exit={bool.TrueString}&loginFromPlaylists={bool.TrueString}&from-main-view=true";
            var authUri = "auth" + "?" + queryParams; // Go back to main view on exit.
            multiNavigation.NavigateRoot("More").NavigateInto("More", "root").NavigateInto("More", authUri);
        }
        else
        {
            BrowseNavigationHandler.NavigateToStreamingServiceLoginProblemSolution(multiNavigation, endpointId);
        }

        // The chained navigation steps are finished with Complete.
        multiNavigation.Complete();
    }

    /// <inheritdoc />
    public void OnCreateNewRequested(string endpointId, string playlistName, string playlistDescription = "")
    {
        // Same gate as OnAddToRequested: no playlist is created before collection has completed.
        if (this.currentState != EAddToPlaylistCollectionState.CollectionComplete)
        {
            return;
        }

        var metadata = new MediaMetadata();
        metadata.Add(this.tagManager.Playlist.Title, playlistName);
        // The description tag is added only when text was given, so an empty description leaves
        // the tag out.
        if (!String.IsNullOrEmpty(playlistDescription))
        {
            metadata.Add(this.tagManager.Audio.Description, playlistDescription);
        }

        // Success text gets the playlist name as {0} and the item count as {1}.
        var createAndAddTracksAction = new CreateWithItemsAction(endpointId, metadata, this.itemsToAdd, String.Format(this.textProvider.Text("Actions.AddToPlaylist.Creation.Success", string.Empty), playlistName, this.itemsToAdd.Count), this.textProvider.Text("Actions.AddToPlaylist.Creation.Failure", "Failed to create new playlist"));
        this.store.Dispatch(createAndAddTracksAction);

        this.CommandCloseActions.Execute();
    }

    /// <summary>
    /// Appends to the lists, so it is meant to run once per initialization; the cloud endpoint gets
    /// the localized "My Playlists" name and a special URI, other endpoints get the name and logo
    /// from the helpers.
    /// </summary>
    private void ConstructServiceViewModels(IReadOnlyList<string> endpointIds, IEnumerable<IMediaMetadata> itemsToAdd)
    {
        foreach (var endpointId in endpointIds)
        {
            if (endpointId == CloudEndpointId)
            {
                this.serviceDetails.Add(new AvailableService(endpointId, this.textProvider.Text("CloudPlaylists", "My Playlists"), SpecialUri.MakeSpecialUri(endpointId)));
            }
            else
            {
                this.serviceDetails.Add(new AvailableService(endpointId, StreamingServiceHelpers.GetServiceNameFromId(endpointId), StreamingServiceHelpers.GetHintLogoForServiceId(endpointId)));
            }

            // Each service view model receives only the first item, or null when there are none,
            // plus this view model as its host.
            this.serviceViewModels.Add(new ServiceViewModel(this.log, endpointId, this.store, this, itemsToAdd.FirstOrDefault(), this.playlistManager));
        }

        // Notified once after the loop instead of once per added service.
        this.RaisePropertyChanged(nameof(this.ServiceDetails));
        this.RaisePropertyChanged(nameof(this.ServiceViewModels));
    }

    /// <summary>
    /// Expands albums, playlists and similar containers into playable tracks through the collector
    /// and the policy.
    /// </summary>
    private void ExpandItemsToTracks(IEnumerable<IMediaDatum> datums)
    {
        // Datum expansion needs the source endpoint to browse the containers; without it the
        // assert fires.
        Do.Assert(!String.IsNullOrEmpty(this.Parameters.ItemEndpointId), "No streaming service so no idea how to collect items.");

        var endpoint = Mvx.IoCProvider.Resolve<IBrowseManager>().MediaEndpoint(this.Parameters.ItemEndpointId);
        Do.Assert(endpoint != null, "Requires endpoint to be available");
        // The current UI language is passed as the only language, and each progress report goes to
        // OnTrackCollectionProgressChanged.
        this.trackCollector.Collect(endpoint, datums, this.cancellationTokenSource.Token, new[] { this.textProvider.Language }, this.OnTrackCollectionProgressChanged)
            .ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    var ex = t.Exception.GetBaseException();
                    this.log.With(nameof(AddToPlaylistViewModel), nameof(this.ExpandItemsToTracks)).Write("Failed to expand datums.", ex);
                    this.OnTrackCollectionFailed();
                    return;
                }

                var expandedTracks = t.Result;
                // Appends to itemsToAdd instead of replacing it, so a list given to the
                // constructor keeps what it already held.
                this.itemsToAdd.AddRange(expandedTracks);
                this.OnTrackCollectionFinished(this.itemsToAdd.Count);
            }, this.cancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    /// <summary>
    /// Only the number of playable items found is shown, e.g. "Finding tracks ... (42)"; the
    /// container count is not used.
    /// </summary>
    private void OnTrackCollectionProgressChanged(int visitedContainers, int foundPlayableItems)
    {
        this.StateText = String.Format(this.textProvider.Text("Actions.AddToPlaylist.TrackCollectionFormat", "Finding tracks ... ({0})"), foundPlayableItems);
    }

    private void OnTrackCollectionFinished(int foundItems)
    {
        // Moves the old current state into last, e.g. (Initial, Collecting) becomes (Collecting,
        // CollectionComplete).
        this.CollectionState = (this.currentState, EAddToPlaylistCollectionState.CollectionComplete);
        this.StateText = String.Format(this.textProvider.Text("Actions.AddToPlaylist.TrackCollectionFinishedFormat", "Found {0} track(s)"), foundItems);
    }

    private void OnTrackCollectionFailed()
    {
        // Same shift as on success, but it ends in CollectionFailed, which also keeps add and
        // create requests ignored.
        this.CollectionState = (this.currentState, EAddToPlaylistCollectionState.CollectionFailed);
        this.StateText = this.textProvider.Text("Actions.AddToPlaylist.TrackCollectionFailed", "Track search failed. Please try again.");
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Cancel comes before Dispose so pending continuations see the cancelled token and are
            // skipped.
            this.cancellationTokenSource.Cancel();
            this.cancellationTokenSource.Dispose();

            foreach (var vm in this.serviceViewModels)
            {
                vm.Dispose();
            }

            this.serviceDetails.Clear();
            this.serviceViewModels.Clear();

            // Releases the stored snapshot for this id once the view model no longer needs it.
            this.actionsSnapshotManager.ClearSnapshot(this.Parameters.ItemSnapshotId);
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Decides which datums the collector treats as playable tracks and which it opens as
    /// containers, and caps the total at MaxTracks.
    /// </summary>
    internal class CloudPlaylistTrackCollectorPolicy : ITrackCollectorPolicy
    {
        private readonly ITagManager tagManager;

        public CloudPlaylistTrackCollectorPolicy(ITagManager tagManager, uint maxTracks)
        {
            this.tagManager = tagManager;
            this.MaxTracks = maxTracks;
        }

        /// <inheritdoc />
        public uint MaxTracks { get; private set; }

        /// <inheritdoc />
        public bool CanPlay(IMediaDatum datum)
        {
            // Radio stations and any mix are never added directly as tracks.
            if (datum.IsRadioStation() || datum.IsMix())
            {
                return false;
            }

            // A datum is playable only if it carries an audio URI tag.
            return datum[this.tagManager.Audio.Uri] != null;
        }

        /// <inheritdoc />
        public bool CanExpand(IMediaDatum datum)
        {
            // A datum is expanded only if it has at least one type and is not a radio station, an
            // episode or a mix matched by IsDeezerMix; other mixes can still be expanded.
            return datum.Type.Any() && !datum.IsRadioStation() && !datum.IsEpisode() && !datum.IsDeezerMix();
        }
    }
}
