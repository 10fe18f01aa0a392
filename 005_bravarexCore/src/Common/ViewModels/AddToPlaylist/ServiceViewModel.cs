/*
 * Drives one streaming service's page in an add-to-playlist flow, choosing among login prompt,
 * loading, error, empty, list and create-new views. The constructor subscribes to the store, and
 * each relevant state change runs UpdateViewModel, which checks login through the host and, when a
 * session starts, gets a playlist handler and starts LoadPlaylists. LoadPlaylists fetches
 * asynchronously, and at most one fetch is pending, since every new fetch, logout and Dispose
 * cancels the previous one through CancelLoad. User actions such as login, add and create are
 * passed to the host along with the service id.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using CyreTro.Os.App;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using StreamingService;
using Redux;
using System;
using System.Collections.Generic;
using bravarex.Core.Browse.Store;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace bravarex.Core.Common.ViewModels.AddToPlaylist
{
    /// <summary>
    /// Binds UI state for one service id and owns the store subscription and any pending fetch;
    /// Dispose releases both.
    /// </summary>
    class ServiceViewModel : MvxViewModel, IServiceViewModel, IDisposable
    {
        /// <summary>
        /// Callbacks into the owning screen, which supply text, decide login state and handle the
        /// user's requests for this service.
        /// </summary>
        internal interface IHost
        {
            bool IsEndpointLoggedIn(string endpointId, AppState state);
            (string Header, string Message, string Button) GetLoginMessages(string endpointId);
            void OnLoginRequested(string endpointId);
            (string CustomHeader, string CustomMessage) GetDefaultErrorMessage(string endpointId);
            void OnAddToRequested(string endpointId, IMediaDatum playlist);
            (string Header, string Message, string MessageDescription) GetDefaultCreateNewMessage(string endpointId);
            void OnCreateNewRequested(string endpointId, string playlistName, string playlistDescription);
        }

        /// <summary>
        /// Service id that GetRootItem compares against to decide whether a root item is passed to
        /// the playlist fetch.
        /// </summary>
        private const string kCloudPlaylistId = global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId;
        private readonly ILog log;
        private readonly IHost host;
        private readonly IMediaMetadata rootItem;
        private readonly IStore<AppState> store;
        /// <summary>
        /// Store subscription created in the constructor and disposed in Dispose(true).
        /// </summary>
        private readonly IDisposable loginWatcher;
        private readonly IMediaEndpointPlaylistManager playlistManager;

        /// <summary>
        /// While true, ViewModelState reports CreateNewForm no matter what state is stored
        /// underneath.
        /// </summary>
        private bool createNewShown;

        private string currentErrorHeader;
        private string currentErrorMessage;
        private EServiceViewModelState viewModelState;

        /// <summary>
        /// Non-null exactly while the service is treated as logged in, so UpdateViewModel uses it
        /// to tell whether login state changed.
        /// </summary>
        private IMediaEndpointPlaylists currentHandler;
        private IReadOnlyList<IMediaDatum> currentPlaylistList;

        /// <summary>
        /// Source for the fetch in progress, or null when none is pending.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        private bool showDescriptionTextView;
        /// <summary>
        /// Set once in the constructor, and true only for the two service ids checked there.
        /// </summary>
        public bool ShowDescriptionTextView
        {
            get => showDescriptionTextView;
            private set
            {
                SetProperty(ref showDescriptionTextView, value, nameof(ShowDescriptionTextView));
            }
        }
        /// <summary>
        /// Starts in Loading with an empty list, reads all display strings from the host once, then
        /// subscribes to the store.
        /// </summary>
        public ServiceViewModel(
            ILog log,
            string endpointId,
            IStore<AppState> store,
            IHost host,
            IMediaMetadata rootItem,
            IMediaEndpointPlaylistManager playlistManager)
        {
            this.log = log;
            this.store = store;
            this.playlistManager = playlistManager;
            this.host = host;
            this.rootItem = rootItem;

            ServiceId = endpointId;
            currentHandler = null;
            createNewShown = false;
            ExistingPlaylists = Array.Empty<IMediaDatum>();
            ViewModelState = EServiceViewModelState.Loading;

            (ErrorHeaderText, ErrorMessageText) = host.GetDefaultErrorMessage(ServiceId);
            (CreateNewHeaderText, CreateNewNameMessageText, CreateNewDescriptionMessageText) = host.GetDefaultCreateNewMessage(ServiceId);
            (NeedsLoginHeaderText, NeedsLoginMessageText, NeedsLoginButtonText) = host.GetLoginMessages(ServiceId);

            if (ServiceId == "qobuz.com" || ServiceId == "tidalhifi.com")
            {
                ShowDescriptionTextView = true;
            }
            CommandShowLoginPage = new MvxCommand(() => host.OnLoginRequested(ServiceId));

            // Refresh is allowed unless the view shows the login prompt or an error; LoadPlaylists
            // asserts a handler exists.
            CommandRefreshPlaylistList = new MvxCommand(
                LoadPlaylists,
                () => ViewModelState != EServiceViewModelState.NeedsLogin && ViewModelState != EServiceViewModelState.Error);

            CommandAddToPlaylist = new MvxCommand<IMediaDatum>(playlist => host.OnAddToRequested(ServiceId, playlist));

            CommandShowCreateNewForm = new MvxCommand(() => CreateNewShown = true);
            CommandHideCreateNewForm = new MvxCommand(() => CreateNewShown = false);
            // Creation is disabled while the name is null, empty or whitespace; the description is
            // not checked.
            CommandCreateNewPlaylist = new MvxCommand<(string playlistName, string playlistDescription)>(
                details => host.OnCreateNewRequested(ServiceId, details.playlistName, details.playlistDescription),
                details => !string.IsNullOrWhiteSpace(details.playlistName));

            // Reacts only when rooms, streaming service state or available endpoints change; the
            // three values are compared together as one tuple.
            loginWatcher = this.store
                .DistinctUntilChanged(x => Tuple.Create(x.House.RoomsAvailable, x.Browse.StreamingServiceState, x.Browse.AvailableMediaEndpoints))
                .Subscribe(state =>
                {
                    try
                    {
                        UpdateViewModel(state);
                    }
                    catch (Exception ex)
                    {
                        log.With($"{nameof(ServiceViewModel)}:{ServiceId}", "Store subscription").Write("Failed.", ex);

                        // Any exception from UpdateViewModel leaves the page in Error instead of
                        // leaving the subscription faulted.
                        ViewModelState = EServiceViewModelState.Error;
                    }
                });
        }

        /// <summary>
        /// The create-new form hides the stored state without replacing it, so closing the form
        /// shows the earlier state again.
        /// </summary>
        public EServiceViewModelState ViewModelState
        {
            get => CreateNewShown ? EServiceViewModelState.CreateNewForm : viewModelState;
            private set => SetProperty(ref viewModelState, value, nameof(ViewModelState));
        }

        public string ServiceId { get; }

        public string ErrorHeaderText
        {
            get => currentErrorHeader;
            private set => SetProperty(ref currentErrorHeader, value, nameof(ErrorHeaderText));
        }

        public string ErrorMessageText
        {
            get => currentErrorMessage;
            private set => SetProperty(ref currentErrorMessage, value, nameof(ErrorMessageText));
        }

        public string NeedsLoginHeaderText { get; }

        public string NeedsLoginMessageText { get; }

        public string NeedsLoginButtonText { get; }

        public IMvxCommand CommandShowLoginPage { get; }

        public IReadOnlyList<IMediaDatum> ExistingPlaylists
        {
            get => currentPlaylistList;
            private set => SetProperty(ref currentPlaylistList, value, nameof(ExistingPlaylists));
        }

        public IMvxCommand CommandRefreshPlaylistList { get; }

        public string CreateNewHeaderText { get; }

        public string CreateNewNameMessageText { get; }

        public string CreateNewDescriptionMessageText { get; }

        public IMvxCommand CommandShowCreateNewForm { get; }

        public IMvxCommand CommandHideCreateNewForm { get; }

        public IMvxCommand<IMediaDatum> CommandAddToPlaylist { get; }

        public IMvxCommand<(string playlistName, string playlistDescription)> CommandCreateNewPlaylist { get; }

        /// <summary>
        /// Changing this also raises ViewModelState, because that getter's result depends on this
        /// flag.
        /// </summary>
        private bool CreateNewShown
        {
            get => createNewShown;
            set
            {
                if (SetProperty(ref createNewShown, value, nameof(CreateNewShown)))
                {
                    RaisePropertyChanged(nameof(ViewModelState));
                }
            }
        }

        private void UpdateViewModel(AppState state)
        {
            var hadHandler = currentHandler != null;
            var isLoggedIn = host.IsEndpointLoggedIn(ServiceId, state);
            // Is true only at a login or logout edge. Example: with no handler yet and the user
            // logged in, false != true makes it true and playlists load. A later store change
            // while still logged in gives true != true, so nothing reloads.
            var changed = hadHandler != isLoggedIn;

            // Logging out always resets the page, even if it was already in NeedsLogin.
            if (!isLoggedIn)
            {
                CancelLoad();
                currentHandler = null;
                ExistingPlaylists = Array.Empty<IMediaDatum>();
                ViewModelState = EServiceViewModelState.NeedsLogin;
            }
            else
            {
                if (changed)
                {
                    CancelLoad();

                    // Always true inside this else branch.
                    if (isLoggedIn)
                    {
                        Do.Assert(playlistManager.IsRegistered(ServiceId));
                        currentHandler = playlistManager.GetHandlerFor(ServiceId);
                        LoadPlaylists();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any pending fetch with a new one, and its result or failure updates state when
        /// it arrives.
        /// </summary>
        private void LoadPlaylists()
        {
            Do.Assert(currentHandler != null, "No handler to load with");

            // Cancels the earlier fetch so its late result cannot overwrite this one's.
            CancelLoad();

            ViewModelState = EServiceViewModelState.Loading;

            cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            var rootItem = GetRootItem(ServiceId, this.rootItem);

            // The continuation is skipped if the fetch is cancelled or its token fires first, so a
            // superseded load changes no state. It runs on the default scheduler, not the caller's
            // context.
            currentHandler.GetAvailablePlaylists(rootItem, cancellationToken)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        log.With(nameof(ServiceViewModel), "LoadPlaylists").Write("Failed to load playlists.", t.Exception.GetBaseException());

                        ViewModelState = EServiceViewModelState.Error;
                    }
                    else
                    {
                        var playlists = t.Result;

                        ExistingPlaylists = playlists;
                        // An empty list shows the Empty view, and one or more playlists show
                        // PlaylistsAvailable.
                        ViewModelState = playlists.Count == 0 ? EServiceViewModelState.Empty : EServiceViewModelState.PlaylistsAvailable;
                    }
                }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Can be called repeatedly, because the source is cancelled and disposed only once and
        /// then set to null.
        /// </summary>
        private void CancelLoad()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
            }

            cancellationTokenSource = null;
        }

        /// <summary>
        /// Returns null for the cloud-playlist service and otherwise returns the given root item
        /// unchanged.
        /// </summary>
        private static IMediaMetadata GetRootItem(string serviceId, IMediaMetadata rootItem)
        {
            return serviceId == kCloudPlaylistId ? null : rootItem;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases resources only when disposing is true, meaning a call from Dispose; when false,
        /// nothing happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                loginWatcher.Dispose();
                CancelLoad();
            }
        }
    }
}
