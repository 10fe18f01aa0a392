/*
 * Shows the actions available for items held in a registered snapshot, either media datums or a
 * single preset, grouped into sections. The constructor resolves services and subscribes to room
 * availability, favourites changes and the room cache, and each of these calls GetNewActions.
 * OnInitialized reads the parameters, builds the playback controller and four sections, then loads
 * once. Each load cancels the previous one, reads the snapshot asynchronously and, on the main
 * thread, feeds the results to every section before rebuilding the visible list and state. Actions
 * that need a logged-in endpoint pass through RequestAuthenticatedAction, which can park them
 * behind a password form that DoLogin verifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using bravarex.Core.Common.ViewModels.Actions.Model;
using bravarex.Core.Common.ViewModels.Actions.Sections;
using bravarex.Core.House.Store;
using bravarex.Core.Pins;
using bravarex.Core.Support.Extensions;
using MvvmCross;
using MvvmCross.Commands;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.Actions;

/// <summary>
/// Implements the authentication-handler interface so that StreamingServiceSection, which receives
/// this instance, can route its actions through RequestAuthenticatedAction.
/// </summary>
public class ActionsViewModel : BravarexViewModelBase<IActionsViewModelParams>, IActionsViewModel,
    Sections.IStreamingServiceAuthenticationHandler
{
    private readonly ITagManager tagManager;

    private readonly IWatchableThread thread;
    private readonly IPinsManager pinsManager;
    private readonly Browse.IBrowseManager browseManager;

    private readonly DisposeHandler disposeHandler;
    private readonly global::Core.Common.Notifications.INotificationManager notificationManager;
    private readonly StreamingService.IMediaEndpointPlaylistManager playlistManager;
    /// <summary>
    /// The subset of actionSections currently shown. UpdateVisibleActions rebuilds it and
    /// NewSections exposes it.
    /// </summary>
    private readonly List<IActionsSectionViewModel> visibleSections;
    private readonly IActionsSnapshotManager actionsSnapshotManager;
    private readonly StreamingService.IMediaEndpointFavouritesManager favouritesManager;
    /// <summary>
    /// All four sections in display order. ConstructSections fills this list once, and each load
    /// then updates the sections in place.
    /// </summary>
    private readonly List<IOwnedActionsSectionViewModel> actionSections;
    private readonly bravarex.Core.House.CurrentRoomAvailabilityWatcher currentRoomAvailabilityWatcher;
    private UiActionFactory actionFactory;


    /// <summary>
    /// OnInitialized sets at most one of these flags. If neither is set, LoadItems shows the error
    /// state.
    /// </summary>
    private bool isDatums;
    private bool isPresets;

    private string password;
    private string errorMessage;
    /// <summary>
    /// The wrapped action held while the login form is up. It runs and is cleared after a
    /// successful password check.
    /// </summary>
    private Action pendingAction;

    private IDisposable roomSubscription;
    private IDisposable favouritesWatcher;
    private IDisposable pinStateSubscription;

    private EActionsViewModelState viewModelState;

    private IPlaybackController playbackController;
    /// <summary>
    /// Replaced on every reload. Its token gates both the load continuations and the login
    /// continuations.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;

    public ActionsViewModel() : base(null, null, null, null, null)
    {
        thread = Mvx.IoCProvider.Resolve<IWatchableThread>();
        notificationManager = Mvx.IoCProvider.Resolve<global::Core.Common.Notifications.INotificationManager>();
        actionsSnapshotManager = Mvx.IoCProvider.Resolve<IActionsSnapshotManager>();
        playlistManager = Mvx.IoCProvider.Resolve<StreamingService.IMediaEndpointPlaylistManager>();
        favouritesManager = Mvx.IoCProvider.Resolve<StreamingService.IMediaEndpointFavouritesManager>();
        pinsManager = Mvx.IoCProvider.Resolve<IPinsManager>();
        browseManager = Mvx.IoCProvider.Resolve<Browse.IBrowseManager>();

        disposeHandler = new DisposeHandler();

        actionSections = new List<IOwnedActionsSectionViewModel>(4);
        visibleSections = new List<IActionsSectionViewModel>(4);

        // Hookup to house. Room changes are used for routing to new queue.
        currentRoomAvailabilityWatcher = new House.CurrentRoomAvailabilityWatcher(store);
        // DistinctUntilChanged drops repeated availability values, so only a real change stores
        // the flag and starts a reload.
        roomSubscription = currentRoomAvailabilityWatcher.WhenRoomAvailabilityChanges
            .DistinctUntilChanged()
            .Subscribe(currentRoomIsAvailable =>
            {
                IsCurrentRoomAvailable = currentRoomIsAvailable;
                GetNewActions(IsCurrentRoomAvailable);
            });

        // A favourites change triggers a reload that uses the last known room availability.
        var favouritesChanged = Observable.FromEventPattern(
            handler => favouritesManager.EventFavouritesChanged += handler,
            handler => favouritesManager.EventFavouritesChanged -= handler);

        favouritesWatcher = favouritesChanged
            .Subscribe(_ => GetNewActions(IsCurrentRoomAvailable));

        tagManager = new TagManager();

        cancellationTokenSource = new CancellationTokenSource();

        // Set up UI Commands
        CommandLogin = new MvxCommand(DoLogin, () => !string.IsNullOrEmpty(password) && !(ViewModelState == EActionsViewModelState.LoggingIn));

        // A null action or a null SelectedAction does nothing.
        CommandExecuteAction = new MvxCommand<IUiAction>(action =>
        {
            action?.SelectedAction?.Invoke();
        });

        // VM state
        viewModelState = EActionsViewModelState.Loading;

        // Reloads whenever the RoomCache dictionary, wrapped in ReferenceWrapper, differs from the
        // previous one by that wrapper's comparison.
        pinStateSubscription = store.DistinctUntilChanged(state => new Utility.ReferenceWrapper<IDictionary<string, RoomState>>(state.House.RoomCache))
             .Subscribe(state => GetNewActions(IsCurrentRoomAvailable));
    }

    /// <summary>
    /// Reads Parameters, so it needs Prepare to have supplied them first.
    /// </summary>
    public override void OnInitialized()
    {
        // Datum parameters set isDatums and copy the endpoint id and parent datum. Preset
        // parameters set only isPresets and PresetSource; the endpoint id is filled in later from
        // the preset itself.
        switch (Parameters)
        {
            case IDatumActionsViewModelParams datumParams:
                isDatums = true;

                MediaEndpointId = datumParams.MediaEndpointId;
                ParentDatum = datumParams.ParentDatum;
                break;
            case IPresetActionsViewModelParams presetsParams:
                isPresets = true;
                PresetSource = presetsParams.PresetSource;
                break;
        }

        Do.Assert(!isDatums || !isPresets, "ActionsViewModel has been incorrectly configured for either datums or presets");

        // Create a new controller.
        playbackController = new PlaybackController(MediaEndpointId, Mvx.IoCProvider.Resolve<Browse.IBrowseManager>(), textProvider,
            Mvx.IoCProvider.Resolve<global::Core.Common.Notifications.INotificationManager>(), store,
            thread, tagManager, null, null);

        // The sections take playbackController, so they are built after it, and the first load
        // follows.
        ConstructSections();
        GetNewActions(IsCurrentRoomAvailable);
    }

    public string SnapshotSourceId => Parameters.SnapshotSourceId;
    public string MediaEndpointId { get; private set; }
    public string PresetSource { get; private set; }
    public IMediaDatum ParentDatum { get; private set; }
    internal bool IsCurrentRoomAvailable { get; private set; }

    public IReadOnlyList<IActionsSectionViewModel> NewSections => visibleSections;
    public IMvxCommand<IUiAction> CommandExecuteAction { get; private set; }

    public EActionsViewModelState ViewModelState
    {
        get => viewModelState;
        private set => SetProperty(ref viewModelState, value);
    }

    public string ErrorMessage
    {
        get => errorMessage;
        private set => SetProperty(ref errorMessage, value);
    }

    public string Password
    {
        get => password;
        set
        {
            SetProperty(ref password, value);
            RaisePropertyChanged(() => CommandLogin);
        }
    }

    public IMvxCommand CommandLogin { get; private set; }

    private void GetNewActions(bool hasRoom)
    {
        // The password form stays, with its login under way (whose continuations use the token), until the page closes.
        if (ViewModelState == EActionsViewModelState.LoginForm || ViewModelState == EActionsViewModelState.LoggingIn)
        {
            return;
        }

        // Cancelling the old token keeps a still-pending continuation of the previous read from
        // running, so a slower, older load cannot overwrite a newer one.
        if (cancellationTokenSource != null)
        {
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();
            cancellationTokenSource = null;
        }

        cancellationTokenSource = new CancellationTokenSource();

        // Without parameters there is nothing to load, but the new token is still created.
        if (Parameters != null)
        {
            LoadItems(hasRoom, cancellationTokenSource.Token);
        }
    }

    private void LoadItems(bool hasRoom, CancellationToken cancellationToken)
    {
        ViewModelState = EActionsViewModelState.Loading;

        // The snapshot is looked up by SnapshotSourceId, and a missing registration goes straight
        // to the error state.
        var snapshot = actionsSnapshotManager.Fetch(SnapshotSourceId);

        if (snapshot == null)
        {
            log.With(nameof(ActionsViewModel), nameof(LoadItems)).Write($"Failed to fetch the snapshot for this view model from the cache. Has it been registered? SourceId: {SnapshotSourceId}");

            UpdateItemsWithError();
            return;
        }

        if (isDatums)
        {
            // With NotOnCanceled and the token, a superseded or disposed load never reaches
            // UpdateItemsWithDatums. ExecuteSynchronously runs the continuation on the thread that
            // completes the read.
            snapshot.ReadAsDatums(thread, cancellationToken)
                .ContinueWith(UpdateItemsWithDatums, cancellationToken, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }
        else if (isPresets)
        {
            snapshot.ReadAsPresets(thread, cancellationToken)
                .ContinueWith(UpdateItemsWithPresets, cancellationToken, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }
        else
        {
            // Show error
            UpdateItemsWithError();
        }
    }

    private void ConstructSections()
    {
        // One factory is shared by all four sections.
        actionFactory = new UiActionFactory(store, SourceHandler, RouteSegment, NavigationService);

        // Insertion order here is the order in which sections appear, because UpdateVisibleActions
        // walks this list in sequence.
        actionSections.Add(new PlaybackActionsSection(actionFactory, textProvider, playbackController, notificationManager, ParentDatum));
        actionSections.Add(new PeldevioActionSection(MediaEndpointId, ParentDatum, store, actionFactory, pinsManager, textProvider, playlistManager, actionsSnapshotManager));
        actionSections.Add(new StreamingServiceSection(MediaEndpointId, store, ParentDatum, tagManager, actionFactory, textProvider, actionsSnapshotManager, playlistManager, favouritesManager, this));
        actionSections.Add(new ExploreSection(MediaEndpointId, tagManager, actionFactory, textProvider, browseManager.LinkToManager));
    }

    private void UpdateItemsWithError()
    {
        // Empties the shown list and announces it before switching the state to Error.
        visibleSections.Clear();

        RaisePropertyChanged(() => NewSections);

        ViewModelState = EActionsViewModelState.Error;
    }
    
    private void UpdateItemsWithDatums(Task<IEnumerable<IMediaDatum>> fetchTask)
    {
        Do.Assert(!fetchTask.IsCanceled, "Continuation should not be run when cancelled.");

        if (fetchTask.IsFaulted)
        {
            log.With(nameof(ActionsViewModel), nameof(UpdateItemsWithDatums))
                .Write("Failed to read contents (Datum)", fetchTask.Exception.GetBaseException());
            UpdateItemsWithError();

            return;
        }

        // Result is read only after the fault check, and cancelled tasks never reach this method.
        var datums = fetchTask.Result;

        // The sections change on the main thread, where the page reads them (a load comes on each room change).
        InvokeOnMainThread(() =>
        {
            foreach (var sectionCreator in actionSections)
            {
                // Each section receives the endpoint id first, then the datums.
                sectionCreator.UpdateMediaEndpointId(MediaEndpointId);
                sectionCreator.UpdateActionsFor(datums);
            }

            UpdateVisibleActions();
        });
    }

    private void UpdateItemsWithPresets(Task<IEnumerable<IMediaPreset>> fetchTask)
    {
        Do.Assert(!fetchTask.IsCanceled, "Continuation should not be run when cancelled");

        if (fetchTask.IsFaulted)
        {
            log.With(nameof(ActionsViewModel), nameof(UpdateItemsWithPresets))
                .Write("Failed to read contents (Presets)", fetchTask.Exception.GetBaseException());
            return;
        }

        var presets = fetchTask.Result;

        // Single throws unless exactly one preset is present, for example when the snapshot is
        // empty or holds two presets.
        Do.Assert(presets.Count() == 1, "Actions for presets should only operate on a single preset");

        var preset = presets.Single();

        // Sniff the preset to see if we can extract the media endpoint id.
        var sniffedMediaEndpointId = preset.TrySniffMediaEndpointId();
        if (string.IsNullOrEmpty(sniffedMediaEndpointId))
        {
            log.With(nameof(ActionsViewModel), nameof(UpdateItemsWithPresets))
                .Write("No valid endpoint type can been sniffed from the preset. It's likely this preset is from an endpoint/source which doesn't support favouriting. Favourite action will not appear.");
        }
        // Stored even when empty, because RequestAuthenticatedAction and DoLogin later resolve the
        // endpoint from this id.
        MediaEndpointId = sniffedMediaEndpointId;

        InvokeOnMainThread(() =>
        {
            foreach (var sectionBuilder in actionSections)
            {
                sectionBuilder.UpdateMediaEndpointId(sniffedMediaEndpointId);
                sectionBuilder.UpdateActionsFor(PresetSource, preset);
            }

            UpdateVisibleActions();
        });
    }

    private void UpdateVisibleActions()
    {
        // Routed through the same disposeHandler that Dispose uses.
        disposeHandler.WhenNotDisposed(() =>
        {
            visibleSections.Clear();

            foreach (var ownedSection in actionSections)
            {
                // If the section has a title and has an action, show it to the user.
                var visibleTitle = !string.IsNullOrEmpty(ownedSection.Title);
                // A titled section with three actions is shown. A titled section with zero
                // actions, or an untitled one with actions, is hidden.
                var visibleCount = ownedSection.Actions.Count > 0;
                if (visibleTitle && visibleCount)
                {
                    visibleSections.Add(ownedSection);
                }
            }

            RaisePropertyChanged(() => NewSections);

            // The state becomes Empty rather than Error when loading succeeded but no section
            // qualified.
            ViewModelState = visibleSections.Count > 0 ? EActionsViewModelState.ActionsAvailable : EActionsViewModelState.Empty;
        });
    }

    public void RequestAuthenticatedAction(Action authenticatedAction)
    {
        var endpoint = Mvx.IoCProvider.Resolve<Browse.IBrowseManager>()
                                         .MediaEndpoint(MediaEndpointId);

        var authRequiringEndpoint = endpoint as IFavouritingRequiresAuthenticationEndpoint;
        var endpointRequiresAuthentication = authRequiringEndpoint != null;
        // This is null only when the endpoint does not require authentication, a case
        // endpointRequiresAuthentication already covers. A missing value counts as not
        // authenticated.
        var isAuthenticated = authRequiringEndpoint?.IsAuthenticated;

        var endpointIsAuthenticated = isAuthenticated.GetValueOrDefault(false);

        // Every authenticated action closes the page after it runs, whether it runs now or after
        // login.
        Action WrappedAction = () =>
        {
            authenticatedAction();
            CommandNavigateBack.Execute();
        };

        if (!endpointRequiresAuthentication || endpointIsAuthenticated)
        {
            WrappedAction();
        }
        else
        {
            // Setting the field directly leaves CommandLogin unable to run until a new password is
            // entered. The LoginForm state also makes GetNewActions skip reloads.
            pendingAction = WrappedAction;
            password = string.Empty;
            ViewModelState = EActionsViewModelState.LoginForm;
        }
    }

    private void DoLogin()
    {
        var endpoint = Mvx.IoCProvider.Resolve<Browse.IBrowseManager>()
                                         .MediaEndpoint(MediaEndpointId);

        // Only an auth-requiring endpoint that is not yet authenticated starts a check. Every
        // other case, including an unresolved endpoint, ends in the Error state.
        if (endpoint is IFavouritingRequiresAuthenticationEndpoint authRequiringEndpoint && !authRequiringEndpoint.IsAuthenticated)
        {
            // LoggingIn disables CommandLogin and blocks reloads, so the token used below is not
            // replaced during the check.
            ViewModelState = EActionsViewModelState.LoggingIn;

            var task = authRequiringEndpoint.Verify(password);

            // Verify passed
            task.ContinueWith(t =>
            {
                if (t.Result)
                {
                    authRequiringEndpoint.Password = Password;

                    // The pending action is cleared after running so that a later login cannot
                    // replay it.
                    pendingAction?.Invoke();
                    pendingAction = null;
                }
                else
                {
                    ViewModelState = EActionsViewModelState.LoginForm;
                    // Setting the property rather than the field raises a change for CommandLogin,
                    // which then disables itself with the empty password.
                    Password = string.Empty;
                    ErrorMessage = textProvider.Text("Action.Login.InvalidPassword", "Invalid password");
                }
            }, cancellationTokenSource.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

            // Verify failed.
            task.ContinueWith(t =>
            {
                ViewModelState = EActionsViewModelState.LoginForm;
                // Shows the message of the underlying exception rather than that of the aggregate
                // wrapper.
                ErrorMessage = t.Exception.GetBaseException().Message;
            }, cancellationTokenSource.Token, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
        }
        else
        {
            log.With(nameof(ActionsViewModel), nameof(DoLogin))
                .Write("Unable to handle or failed to resolve endpoint for: {0}", MediaEndpointId);
            ViewModelState = EActionsViewModelState.Error;
        }
    }

    /// <summary>
    /// The page is gone: no more reloads, and a load or login still under way changes nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            disposeHandler.WhenNotDisposed(() => disposeHandler.Dispose());
            roomSubscription.Dispose();
            favouritesWatcher.Dispose();
            pinStateSubscription.Dispose();
            // The token is cancelled but not disposed, so any load or login continuation still
            // waiting on it never starts.
            cancellationTokenSource?.Cancel();
        }

        base.Dispose(disposing);
    }
}
