/*
 * Lets the user add items to a playlist on one of at most two services, or create a new playlist
 * there. Tapping a service selector makes that service's view model current. A
 * PropertyChangedHelper then forwards its state and playlist changes to handlers that fill the
 * adapters and show the refresh list, the create form or the login box. A track-collection strip
 * shows progress with a spinner, a lock icon and a background colour that animates from the
 * previous to the new state. Taps, name edits and pull-to-refresh are turned into commands on the
 * current service.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Linq;

using Android.Animation;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;

using bravarex.Core;
using bravarex.Core.Common.ViewModels.AddToPlaylist;
using bravarex.Core.ValueConverters;
using bravarex.Extensions;
using bravarex.ViewUtil;

using MvvmCross;
using MvvmCross.Binding.BindingContext;
using CyreTro.Os.App;

namespace bravarex.Common.Actions
{
    internal class AddToPlaylistView : BaseFragment<IAddToPlaylistViewModel>, View.IOnClickListener, ITextWatcher,
                                       SwipeRefreshLayout.IOnRefreshListener, IDialogDisplayedContent
    {
        // Based on https://developer.android.com/guide/components/fragments#Transaction
        private ObjectAnimator? currentAnimator;

        // The input container, used to create a new playlist on the target service
        private View? creationContainer = null;
        /// <summary>
        /// The text in this field becomes the new playlist's name, and each edit re-checks whether
        /// the create button may be enabled.
        /// </summary>
        private EditText? newPlaylistName = null;
        private Button? createNewButton = null;

        private RecyclerView? playlistList = null;
        private SwipeRefreshLayout? refreshLayout = null;

        // The service selection container
        private View? service1Container = null;
        private TextView? service1Name = null;
        private ImageView? service1Icon = null;
        private View? service2Container = null;
        private TextView? service2Name = null;
        private ImageView? service2Icon = null;

        // The optional login container
        private View? loginContainer = null;

        // The adapters for the playlist list
        private AddToPlaylistAdapter? adapter;
        /// <summary>
        /// Supplies the row at the top of the list that opens the create-new form; its click
        /// command comes from the current service.
        /// </summary>
        private AddToPlaylistAddToAdapter? addToAdapter;

        // We need to detect property changes on the IServiceViewModel instances we hold on to
        private readonly PropertyChangedHelper servicePropertyChangedHelper;

        // This is the currently available service.
        private IServiceViewModel? currentService;

        /// <summary>
        /// The pull-to-refresh playlist list is shown only in these states; in CreateNewForm or any
        /// other state it is hidden.
        /// </summary>
        private static readonly EServiceViewModelState[] playlistListVisibleStates = [EServiceViewModelState.Loading,
                                                                                      EServiceViewModelState.PlaylistsAvailable,
                                                                                      EServiceViewModelState.NeedsLogin];

        // The track collection spinner
        private View? trackCollectionSpinner = null;
        /// <summary>
        /// Its background colour is animated whenever the collection state changes.
        /// </summary>
        private View? trackCollectionContainer = null;
        private TextView? trackCollectionLabel = null;
        private ImageView? trackCollectionIcon = null;

        /// <summary>
        /// Index of the chosen service selector, 0 or 1, starting at 0. UpdatePlaylistList clamps
        /// it to the number of service view models.
        /// </summary>
        private int selectedContainer;

        public AddToPlaylistView()
        {
            // The helper and its handlers are built once per fragment instance, before any view
            // exists. Nothing in OnDestroyView touches them, so they outlive a destroyed and
            // recreated view.
            servicePropertyChangedHelper = new PropertyChangedHelper(this);
            ConfigureServicePropertyChangedHandlers(servicePropertyChangedHelper.PropertyChangeHandlers);
        }

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            var root = inflater.Inflate(Resource.Layout.AddToPlaylist, container, false);
            if (root != null)
            {
                // Create and input container, used to create new playlists
                creationContainer = root.FindViewById(Resource.Id.new_playlist_container);
                newPlaylistName = root.FindViewById<EditText>(Resource.Id.new_playlist_name);
                createNewButton = root.FindViewById<Button>(Resource.Id.create_new_button);

                // And the playlist list
                playlistList = root.FindViewById<RecyclerView>(Resource.Id.playlist_list);
                // Wraps the playlist list; its visibility and spinner follow the current service's
                // state.
                refreshLayout = root.FindViewById<SwipeRefreshLayout>(Resource.Id.refresh_layout);

                // Create the service container
                service1Container = root.FindViewById(Resource.Id.service_1_container);
                service1Name = root.FindViewById<TextView>(Resource.Id.service_1_name);
                service1Icon = root.FindViewById<ImageView>(Resource.Id.service_1_icon);

                service2Container = root.FindViewById(Resource.Id.service_2_container);
                service2Name = root.FindViewById<TextView>(Resource.Id.service_2_name);
                service2Icon = root.FindViewById<ImageView>(Resource.Id.service_2_icon);

                // The track collection spinner and container
                trackCollectionSpinner = root.FindViewById(Resource.Id.track_collection_spinner);
                trackCollectionContainer = root.FindViewById(Resource.Id.add_track_collection_container);
                trackCollectionLabel = root.FindViewById<TextView>(Resource.Id.track_collection_label);
                trackCollectionIcon = root.FindViewById<ImageView>(Resource.Id.track_collection_icon);

                // The login container
                loginContainer = root.FindViewById(Resource.Id.login_container);

                // Create the adapter
                if (adapter == null)
                {
                    // Adapters are created only when missing, so a recreated view reuses the
                    // existing ones and the data they already hold.
                    adapter = new AddToPlaylistAdapter();
                }

                // Create the Add to adapater
                if (addToAdapter == null)
                {
                    addToAdapter = new AddToPlaylistAddToAdapter(inflater);
                }

                // Chuck each of the adapters togethter, ensure the add header is shown at the top of the list
                // Really just used to ensure the add button moves out of the way when creating a new playlist.
                playlistList.SetAdapter(new ConcatAdapter(addToAdapter, adapter));

                // Rows stack vertically from top to bottom, not reversed.
                playlistList.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));

                // Listen for taps on the service selectors
                service1Container.SetOnClickListener(this);
                service2Container.SetOnClickListener(this);

                // The create button stays disabled until a name has been entered
                createNewButton.Enabled = false;
                // The create, cancel and login buttons and both selectors all go to OnClick, which
                // tells them apart by view id.
                createNewButton.SetOnClickListener(this);
                root.FindViewById<Button>(Resource.Id.playlist_cancel_button).SetOnClickListener(this);
                root.FindViewById<Button>(Resource.Id.login_button).SetOnClickListener(this);

                // The fragment is the text watcher here, and only AfterTextChanged does any work.
                newPlaylistName.AddTextChangedListener(this);

                // Ensure when the list is pulled down that we move into the re-checking state
                refreshLayout.SetOnRefreshListener(this);

                // Marks the first selector as active before any service details arrive.
                UpdateContainers();
            }

            return root;
        }

        // MvxFragment defines an empty RegisterPropertyChangeHandlers(), the base class then calls this method
        // with a collection of the returned delegates
        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            // ServiceDetails fills the selectors, while StateText and CollectionState drive the
            // track-collection strip.
            propertyChangeHandlers.Add(nameof(ViewModel.ServiceDetails), UpdateServiceDetails);
            propertyChangeHandlers.Add(nameof(ViewModel.StateText), UpdateTrackCollectionText);
            propertyChangeHandlers.Add(nameof(ViewModel.CollectionState), UpdateTrackCollectionContainer);
        }

        private void ConfigureServicePropertyChangedHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            // These names are matched against PropertyChanged events from the current service view
            // model, not from the page view model.
            propertyChangeHandlers.Add(nameof(IServiceViewModel.ViewModelState), UpdateServiceState);
            propertyChangeHandlers.Add(nameof(IServiceViewModel.ExistingPlaylists), UpdateAdapter);
        }

        public override void OnDestroyView()
        {
            // Stops any running colour animation so it no longer drives the container after the
            // view is torn down.
            currentAnimator?.Cancel();
            currentAnimator?.Dispose();
            currentAnimator = null;
            base.OnDestroyView();
        }

        public void OnClick(View? v)
        {
            if (v?.Id == Resource.Id.service_1_container)
            {
                // Choosing a service first updates how the selectors look, then swaps in that
                // service's view model.
                selectedContainer = 0;
                UpdateContainers();
                UpdatePlaylistList();
            }

            else if (v?.Id == Resource.Id.service_2_container)
            {
                selectedContainer = 1;
                UpdateContainers();
                UpdatePlaylistList();
            }

            else if (v?.Id == Resource.Id.create_new_button)
            {
                if (currentService is null || newPlaylistName is null)
                {
                    return;
                }

                // The create command receives the typed name together with an empty description.
                currentService.CommandCreateNewPlaylist.ExecuteIfAble((newPlaylistName.Text, string.Empty));
            }

            else if (v?.Id == Resource.Id.playlist_cancel_button)
            {
                if (currentService == null)
                {
                    return;
                }

                currentService.CommandHideCreateNewForm.ExecuteIfAble();
            }

            else if (v?.Id == Resource.Id.login_button)
            {
                if (currentService == null)
                {
                    return;
                }

                currentService.CommandShowLoginPage.ExecuteIfAble();
            }
        }

        /// <summary>
        /// SwipeRefreshLayout shows its spinner as soon as the user pulls. It has to be cleared
        /// here when there is no service, or when the refresh command reports it did not run,
        /// because no state change will follow to clear it.
        /// </summary>
        public void OnRefresh()
        {
            if (currentService == null)
            {
                refreshLayout.Refreshing = false;
                return;
            }

            if (!currentService.CommandRefreshPlaylistList.ExecuteIfAble())
            {
                refreshLayout.Refreshing = false;
            }
        }

        /// <summary>
        /// Fills the two service selectors from ServiceDetails. The first is shown whenever at
        /// least one entry exists. The second is shown only when a second entry exists; otherwise
        /// its icon key and name fall back to empty strings. It ends by reselecting the current
        /// service, because the list of services may have changed.
        /// </summary>
        private void UpdateServiceDetails()
        {
            // This should never happen, but just in case, we have stored properties we expect indexes to still exist
            // so raise an assertion if this ever happens
            Do.DebugAssert(ViewModel.ServiceDetails.Count < 3, "Too many services. We currently only suppoty 2");

            // The services are filled once the chosen items have been read; until then there is none to show.
            if (ViewModel.ServiceDetails.Count == 0)
            {
                return;
            }

            var service = ViewModel.ServiceDetails[0];
            var secondaryService = ViewModel.ServiceDetails.Count > 1 ? ViewModel.ServiceDetails[1] : null;
            if (service1Container != null)
            {
                service1Container.Visibility = ViewStates.Visible;
            }

            if (service1Icon != null)
            {
                service1Icon.SetNewImagePath(MusicSourceImageValueConverter.Convert(service.ServiceImageKey, true));
            }

            if (service1Name != null)
            {
                service1Name.Text = service.ServiceName;
            }

            if (service2Container != null)
            {
                // With a single service, the second selector is hidden so only one choice is
                // offered.
                service2Container.Visibility = secondaryService == null ? ViewStates.Gone : ViewStates.Visible;
            }

            if (service2Icon != null)
            {
                service2Icon.SetNewImagePath(MusicSourceImageValueConverter.Convert(secondaryService?.ServiceImageKey ?? string.Empty, true));
            }

            if (service2Name != null)
            {
                service2Name.Text = secondaryService?.ServiceName ?? string.Empty;
            }

            UpdatePlaylistList();
        }

        /// <summary>
        /// Activated marks the chosen selector; for index 0 or 1, exactly one of the two is
        /// activated.
        /// </summary>
        private void UpdateContainers()
        {
            if (service1Container != null)
            {
                service1Container.Activated = selectedContainer == 0;
            }

            if (service2Container != null)
            {
                service2Container.Activated = selectedContainer == 1;
            }
        }

        private void UpdatePlaylistList()
        {
            // Try update the selected container
            var previousSelectedContainer = currentService;

            var numContainers = ViewModel?.ServiceViewModels?.Count ?? 0;
            // Example: with one service view model and selectedContainer 1, the index is
            // Math.Min(0, 1) = 0, so the only service is used. With none, no service is selected
            // and currentService becomes null.
            var selectedViewModel = numContainers > 0 ? ViewModel!.ServiceViewModels[Math.Min(numContainers - 1, selectedContainer)] : null;

            // Detatch the property handler from the old item
            if (previousSelectedContainer != null)
            {
                // Unsubscribing first stops the old service's changes from updating the view once
                // another service is current. If the same service is chosen again, it is removed
                // and then added back, so it stays subscribed exactly once.
                previousSelectedContainer.PropertyChanged -= servicePropertyChangedHelper.OnViewModelPropertyChanged;
            }

            // Store the new item, and attach the delegate
            currentService = selectedViewModel;
            if (currentService != null)
            {
                currentService.PropertyChanged += servicePropertyChangedHelper.OnViewModelPropertyChanged;
            }

            // Re-raises the changes so the registered handlers rebuild the playlist list, click
            // commands and visible containers for the newly current service straight away.
            servicePropertyChangedHelper.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Points the playlist rows at the current service's playlists and its add command, and
        /// points the top row at its show-create-form command.
        /// </summary>
        private void UpdateAdapter()
        {
            if (currentService == null)
            {
                return;
            }

            // Show the playlists of the selected service
            if (adapter != null)
            {
                adapter.Collection = currentService.ExistingPlaylists;
                adapter.OnItemClickCommand = currentService.CommandAddToPlaylist;
            }

            if (addToAdapter != null)
            {
                addToAdapter.OnItemClickCommand = currentService.CommandShowCreateNewForm;
            }
        }

        /// <summary>
        /// Sets the views from the service state. The refresh list shows for Loading,
        /// PlaylistsAvailable and NeedsLogin, the creation form for CreateNewForm, and the login
        /// box only for NeedsLogin, so NeedsLogin shows both the list and the login box.
        /// </summary>
        private void UpdateServiceState()
        {
            if (currentService == null)
            {
                return;
            }

            if (refreshLayout != null)
            {
                refreshLayout.Visibility = playlistListVisibleStates.Contains(currentService.ViewModelState) ?
                                                                              ViewStates.Visible : ViewStates.Gone;
            }

            if (creationContainer != null)
            {
                creationContainer.Visibility = currentService.ViewModelState == EServiceViewModelState.CreateNewForm ?
                                                                                ViewStates.Visible : ViewStates.Gone;
            }

            if (loginContainer != null)
            {
                loginContainer.Visibility = currentService.ViewModelState == EServiceViewModelState.NeedsLogin ?
                                                                             ViewStates.Visible : ViewStates.Gone;
                // The login button's label comes from the service each time the state changes.
                loginContainer.FindViewById<Button>(Resource.Id.login_button).Text = currentService.NeedsLoginButtonText;
            }

            // Start animations
            switch (currentService.ViewModelState)
            {
                // Only these three states set the spinner; in the others it keeps its current value.
                case EServiceViewModelState.Loading: refreshLayout.Refreshing = true; break;
                case EServiceViewModelState.NeedsLogin: refreshLayout.Refreshing = false; break;
                case EServiceViewModelState.PlaylistsAvailable: refreshLayout.Refreshing = false; break;
            }
        }

        private void UpdateTrackCollectionText()
        {
            if (trackCollectionLabel != null)
            {
                trackCollectionLabel.Text = ViewModel.StateText;
            }
        }

        /// <summary>
        /// CollectionState is read as a pair. Item1 is the state the colour animates from, and
        /// Item2 is the current state, which alone decides the spinner and icon. Example: Item1
        /// Collecting and Item2 CollectionFailed makes the spinner invisible (it keeps its space),
        /// shows the clock-lock icon, and fades the background from the spinner colour to the
        /// error-container colour.
        /// </summary>
        private void UpdateTrackCollectionContainer()
        {
            var collectionLoading = ViewModel.CollectionState.Item2 == EAddToPlaylistCollectionState.Collecting;
            var collectionLocked = ViewModel.CollectionState.Item2 == EAddToPlaylistCollectionState.CollectionFailed;
            var collectionNotLocked = ViewModel.CollectionState.Item2 == EAddToPlaylistCollectionState.CollectionComplete;

            if (trackCollectionSpinner != null)
            {
                trackCollectionSpinner.Visibility = collectionLoading ? ViewStates.Visible :
                                                                        ViewStates.Invisible;
            }

            if (trackCollectionIcon != null)
            {
                // When Item2 is any other state the icon is hidden, although its image is still
                // set to the open lock.
                var notFree = collectionLocked || collectionNotLocked;
                var icon = collectionLocked ?
                    Resource.Drawable.ic_lock_clock : Resource.Drawable.ic_lock_open;

                trackCollectionIcon.Visibility = notFree ? ViewStates.Visible : ViewStates.Gone;
                trackCollectionIcon.SetImageResource(icon);
            }

            if (trackCollectionContainer != null)
            {
                // Any state outside the three named ones maps to the green colour.
                var previousColor = ContextCompat.GetColor(Context!, ViewModel.CollectionState.Item1 switch
                {
                    EAddToPlaylistCollectionState.Collecting => Resource.Color.add_track_playlist_spinner_background,
                    EAddToPlaylistCollectionState.CollectionFailed => Resource.Color.md_theme_light_errorContainer,
                    EAddToPlaylistCollectionState.CollectionComplete => Resource.Color.md_theme_light_inversePrimary,
                    _ => Resource.Color.green
                });

                var newColour = ContextCompat.GetColor(Context!, ViewModel.CollectionState.Item2 switch
                {
                    EAddToPlaylistCollectionState.Collecting => Resource.Color.add_track_playlist_spinner_background,
                    EAddToPlaylistCollectionState.CollectionFailed => Resource.Color.md_theme_light_errorContainer,
                    EAddToPlaylistCollectionState.CollectionComplete => Resource.Color.md_theme_light_inversePrimary,
                    _ => Resource.Color.green
                });

                // Start the animator
                currentAnimator?.Cancel();
                currentAnimator?.Dispose();
                // ObjectAnimator sets the container's backgroundColor property on each frame over
                // 333 ms, with ArgbEvaluator blending each colour channel between the two values.
                currentAnimator = ObjectAnimator.OfObject(trackCollectionContainer, "backgroundColor", new ArgbEvaluator(), previousColor, newColour);
                currentAnimator.SetDuration(333);
                currentAnimator.Start();
            }
        }

        #region ITextWatcher
        /// <summary>
        /// Re-checks after every edit of the name field. The button starts disabled in
        /// OnCreateView, so it is enabled only once some text exists.
        /// </summary>
        public void AfterTextChanged(IEditable? s)
        {
            if (newPlaylistName == null || createNewButton == null)
            {
                return;
            }

            var currentText = newPlaylistName.Text;

            // Disable the save button if the text is empty.
            createNewButton.Enabled = !string.IsNullOrEmpty(currentText);
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence? s, int start, int count, int after)
        {
        }

        public void OnTextChanged(Java.Lang.ICharSequence? s, int start, int before, int count)
        {
        }

        #endregion // ITextWatcher

        #region IDialogDisplayedContent
        public string DialogTitle { get { return ViewModel?.PageTitle!; } }

        /// <summary>
        /// Each read returns a new delegate. When invoked, it runs the page view model's close
        /// command, doing nothing if the view model or the command is missing.
        /// </summary>
        public Action? OnClose { get => () => ViewModel?.CommandCloseActions?.ExecuteIfAble(); }
        #endregion
    }
}
