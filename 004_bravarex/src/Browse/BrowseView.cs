/*
 * Implements the Android browse screens. An artist page puts a header adapter ahead of its
 * sectioned content and redraws that header from the artist view model. The browse root picks one
 * of three child fragments (no sources set up, the list of sources, or search) from the search bar
 * and the view model's state. The source list uses an adapter that chooses a cell holder by view
 * model type and sends taps to a view model command. A cloud playlist adapter switches, in edit
 * mode, to rows with an editable name and a delete button, and renames when the keyboard's Done
 * action fires.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using MvvmCross;
using MvvmCross.Commands;
using CyreTro.Os.App;
using bravarex.Common;
using bravarex.Core.Browse.CloudPlaylist.ViewModels;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Browse.ViewModels.MediaEndpointCells;
using bravarex.Core.Common;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Search.ViewModels;
using bravarex.Core.ValueConverters;
using bravarex.Core.ValueConverters.MediaMetadata;
using bravarex.Extensions;
using bravarex.Search;
using bravarex.ViewUtil;
using ViewStates = Android.Views.ViewStates;
using SearchView = bravarex.Search.SearchView;

namespace bravarex.Browse
{
	class ArtistViewContentView
		: SectionedContentView
	{
		private ArtistViewHeaderAdapter mHeaderAdapter;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = base.OnCreateView(inflater, container, savedInstanceState);

            // OnCreateView can run again when the fragment's view is rebuilt, so the header
            // adapter is created once and reused rather than replaced each time.
            if (mHeaderAdapter == null)
            {
				mHeaderAdapter = new ArtistViewHeaderAdapter(inflater, UpdateHeader, OnHeaderButtonPressed);
				mHeaderAdapter.ShowHeader = true;
            }

            // ConcatAdapter shows the header's items before the base class's section adapter, so
            // the header scrolls with the content as its first row.
            if (view is AndroidX.RecyclerView.Widget.RecyclerView recyclerView)
            {
                recyclerView.SetAdapter(new ConcatAdapter(mHeaderAdapter, adapter));
            }
            return view;
		}

		protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
		{
			// Registered before the base handlers, and IDictionary.Add throws on a duplicate key,
			// so the base class must not register IsFavourited as well. A change rebinds only the
			// header, which redraws the star.
			propertyChangeHandlers.Add(nameof(IArtistViewModel.IsFavourited), () => { mHeaderAdapter?.TriggerHeaderUpdate(); });
			base.RegisterPropertyChangeHandlers(propertyChangeHandlers);
		}

		private void OnHeaderButtonPressed(View v)
		{
			// Header taps are ignored unless the view model is an artist view model.
			if (!(ViewModel is IArtistViewModel artistViewModel))
			{
				return;
			}
			
			switch (v.Id)
			{
				case Resource.Id.artist_actions_favourite:
					artistViewModel.CommandFavourite.ExecuteIfAble();
					break;
				case Resource.Id.artist_actions_add_to:
					artistViewModel.CommandShowActions.ExecuteIfAble();
					break;
				case Resource.Id.artist_actions_play:
					artistViewModel.CommandShufflePlay.ExecuteIfAble(artistViewModel.Datum);
					break;
				// Both the biography title and the loading view run Discover with the artist
				// datum.
				case Resource.Id.artist_biography_title:
				case Resource.Id.artist_loading:
					artistViewModel.CommandDiscover.ExecuteIfAble(artistViewModel.Datum);
					break;
			}
		}
		
		private void UpdateHeader(View view)
		{
			if (!(ViewModel is IArtistViewModel artistViewModel))
			{
				return;
			}

			var artistArt = view.FindViewById<ImageView>(Resource.Id.artist_artwork);
			artistArt?.SetNewImagePath(MediaMetadataArtworkValueConverter.Convert(artistViewModel.Datum, EDesiredArtworkQuality.Default, false), false, Resource.Drawable.ic_playlist_placeholder_grey_144dp, Resource.Drawable.ic_playlist_placeholder_grey_144dp);
			
			var titleTextView = view.FindViewById<TextView>(Resource.Id.artist_header_artist_name);
			if (titleTextView != null)
			{
				titleTextView.Text = MediaMetadataTitleValueConverter.Convert(artistViewModel.Datum);	
			}

			// A biography that is empty or exactly "..." counts as absent. For "...", hasBiography
			// is false, so the title is hidden, the text is cleared, the loading view is shown and
			// the actions row is anchored under the artwork.
			var biography = MediaMetadataBiographyValueConverter.Convert(artistViewModel.Datum, true);
			var hasBiography = !string.IsNullOrEmpty(biography) && biography != "...";
			
			var biographyLabel = view.FindViewById(Resource.Id.artist_biography_title);
			if (biographyLabel != null)
			{
				biographyLabel.Visibility = hasBiography ? ViewStates.Visible : ViewStates.Gone;
			}
			
			var biographyTextView = view.FindViewById<TextView>(Resource.Id.artist_biography);
			if (biographyTextView != null)
			{
				biographyTextView.Text = hasBiography ? biography : string.Empty;
			}
			
			// Constraints are reapplied on every header update because the anchor changes with
			// hasBiography.
			UpdateConstraints(view, hasBiography);
			
			var loading = view.FindViewById(Resource.Id.artist_loading);
			if (loading != null)
			{
				loading.Visibility = hasBiography ? ViewStates.Gone : ViewStates.Visible;
			}
			
			var favourite = view.FindViewById<ImageButton>(Resource.Id.artist_actions_favourite);
			if (favourite != null)
			{
				favourite.SetImageResource(artistViewModel.IsFavourited ? Resource.Drawable.ic_star_black_24dp : Resource.Drawable.ic_star_outline_black_24dp);
			}
		}

		private void UpdateConstraints(View view, bool hasBiography)
		{
			var constraintLayout = view.FindViewById<ConstraintLayout>(Resource.Id.artist_header_constraint_layout);

			if (constraintLayout == null)
			{
				return;
			}

			var actionsView = view.FindViewById(Resource.Id.artist_actions);

			if (actionsView == null)
			{
				return;
			}
				
			// Clone copies the layout's current constraints, so ApplyTo changes only the actions
			// row's anchoring and leaves the other views where they are.
			var set = new ConstraintSet();
			set.Clone(constraintLayout);

			// Both the top and bottom of the actions row are tied to the anchor's bottom edge.
			// Clearing first removes the link to the previous anchor before the new links are
			// made.
			var bottom = hasBiography ? Resource.Id.artist_biography_title : Resource.Id.artist_artwork;
			set.Clear(Resource.Id.artist_actions, ConstraintSet.Top);
			set.Clear(Resource.Id.artist_actions, ConstraintSet.Bottom);
			set.Connect(Resource.Id.artist_actions, ConstraintSet.Top, bottom, ConstraintSet.Bottom);
			set.Connect(Resource.Id.artist_actions, ConstraintSet.Bottom, bottom, ConstraintSet.Bottom);
			
			set.ApplyTo(constraintLayout);
		}
	}

	class ArtistView : SectionedView
	{
		protected override BaseFragment<ISectionedViewModel> CreateContentViewFragment()
		{
			return new ArtistViewContentView();
		}
	}

	/// <summary>
	/// Binds one endpoint cell. Each property name maps to the updater that refreshes only the view
	/// it affects, and views missing from a layout are skipped.
	/// </summary>
	class MediaEndpointCellViewHolder : PeldevioRecyclerViewViewHolder<IMediaEndpointCellViewModel>
	{
		public MediaEndpointCellViewHolder(View itemView)
			: base(itemView)
		{
		}

		protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
		{
			propertyChangeHandlers.Add(nameof(IMediaEndpointCellViewModel.Title), UpdateEndpointName);
			propertyChangeHandlers.Add(nameof(IMediaEndpointCellViewModel.Artwork), UpdateEndpointArtwork);
			propertyChangeHandlers.Add(nameof(IMediaEndpointCellViewModel.IsAvailable), UpdateEndpointAvailability);
		}

		private void UpdateEndpointName()
		{
			var title = ItemView.FindViewById<TextView>(Resource.Id.browse_item_title);

			if (title != null)
			{
				title.Text = ViewModel.Title;
			}
		}

		private void UpdateEndpointAvailability()
		{
			var unavailableOverlay = ItemView.FindViewById(Resource.Id.browse_root_item_unavailable_overlay);
			if (unavailableOverlay != null)
			{
				unavailableOverlay.Visibility = ViewModel.IsAvailable ? ViewStates.Gone : ViewStates.Visible;
			}
		}

		private void UpdateEndpointArtwork()
		{
			var thumb = ItemView.FindViewById<ImageView>(Resource.Id.browse_item_thumb);
			
			if (thumb != null)
			{
				// The artwork goes through the music source image converter, and the grey playlist
				// placeholder is passed twice.
				var path = MusicSourceImageValueConverter.Convert(ViewModel.Artwork, true);
				thumb.SetNewImagePath(path, false, Resource.Drawable.ic_playlist_placeholder_grey_144dp, Resource.Drawable.ic_playlist_placeholder_grey_144dp);
			}
		}
	}

	/// <summary>
	/// Adds a subtitle and a logout button to the endpoint cell. The constructor assumes the
	/// inflated layout contains browse_item_logout.
	/// </summary>
	class StreamingServiceCellViewHolder : MediaEndpointCellViewHolder, View.IOnClickListener
	{
		public StreamingServiceCellViewHolder(View itemView)
			: base(itemView)
		{
			itemView.FindViewById(Resource.Id.browse_item_logout).SetOnClickListener(this);
		}

		protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
		{
			// Base handlers are registered first, so name, artwork and availability keep working
			// alongside the subtitle and logout handlers.
			base.RegisterPropertyChangeHandlers(propertyChangeHandlers);
			propertyChangeHandlers.Add(nameof(IStreamingServiceCellViewModel.Subtitle), UpdateEndpointSubtitle);
			propertyChangeHandlers.Add(nameof(IStreamingServiceCellViewModel.HideLogoutAction), UpdateLogoutAction);
		}

		public void OnClick(View v)
		{
			switch (v.Id)
			{
				case Resource.Id.browse_item_logout:
					// Logout runs only when the bound view model is a streaming service cell.
					if (!(ViewModel is IStreamingServiceCellViewModel serviceCellViewModel))
					{
						return;
					}
					serviceCellViewModel.CommandLogout.ExecuteIfAble();
					break;
			}
		}

		void UpdateEndpointSubtitle()
		{
			var subtitle = ItemView.FindViewById<TextView>(Resource.Id.browse_item_subtitle);

			if (subtitle != null)
			{
				subtitle.Text = ViewModel.Subtitle;
			}
		}
		
		void UpdateLogoutAction()
		{
			var logoutButton = ItemView.FindViewById<Button>(Resource.Id.browse_item_logout);
			if (logoutButton != null)
			{
				// Invisible rather than Gone keeps the button's space, so hiding logout does not
				// shift the rest of the row.
				logoutButton.Visibility = ViewModel.HideLogoutAction ? ViewStates.Invisible : ViewStates.Visible;
			}
		}
	}

	/// <summary>
	/// The cell type constants are the RecyclerView view types this adapter returns and then reads
	/// back when creating holders.
	/// </summary>
	class BrowseEditAdapter2
		: GroupedEndpointAdapter
	{
		private const int kMediaEndpointCellType = 0;
		private const int kStreamingServiceCellType = 1;
		private const int kRadioPresetCellType = 2;
		private const int kCloudPlaylistCellType = 3;
		private const int kUnknownCellType = 100;
		
		public IMvxCommand<IMediaEndpointCellViewModel> OnItemClickCommand { get; set; }

		public override int GetEndpointCellViewType(int position)
		{
			var viewModel = GetItemViewModel(position);
			// The switch arms are tried in order, so a view model matching more than one interface
			// gets the first listed type. The general media endpoint arm comes after the more
			// specific ones.
			return viewModel switch
			{
				IStreamingServiceCellViewModel _ => kStreamingServiceCellType,
				IRadioPresetsCellViewModel _ => kRadioPresetCellType,
				ICloudPlaylistsCellViewModel _ => kCloudPlaylistCellType,
				IMediaEndpointCellViewModel _ => kMediaEndpointCellType,
				_ => kUnknownCellType
			};
		}

		public override RecyclerView.ViewHolder CreateItemViewHolder(LayoutInflater inflater, ViewGroup parent, int viewType)
		{
			// Only streaming service cells get their own layout. Radio preset, cloud playlist,
			// media endpoint and unknown types all fall through to the plain endpoint cell.
			if (viewType == kStreamingServiceCellType)
			{
				var streamingView = inflater.Inflate(Resource.Layout.browse_streaming_service_cell, parent, false);
				// The adapter itself listens for clicks on each cell root, which is how taps reach
				// OnCellClicked.
				streamingView.SetOnClickListener(this);
				return new StreamingServiceCellViewHolder(streamingView);
			}
			
			var mediaEndpointView = inflater.Inflate(Resource.Layout.browse_endpoint_cell, parent, false);
			mediaEndpointView.SetOnClickListener(this);
			return new MediaEndpointCellViewHolder(mediaEndpointView);
		}

		public override void BindItemViewHolder(RecyclerView.ViewHolder holder, int position, IMediaEndpointCellViewModel item)
		{
			// StreamingServiceCellViewHolder derives from MediaEndpointCellViewHolder, so this
			// single check binds both kinds of holder.
			if (holder is MediaEndpointCellViewHolder holder2)
			{
				holder2.ViewModel = item;
			}
		}

		public override void OnCellClicked(int position, IMediaEndpointCellViewModel itemViewModel)
		{
			// The command is read once into a local. With no command set, taps do nothing.
			var command = OnItemClickCommand;

			if (command == null)
			{
				return;
			}

			command.ExecuteIfAble(itemViewModel);
		}
	}

	/// <summary>
	/// Android-side states of the browse root. Each one maps to a child fragment in
	/// CreateFragmentFor.
	/// </summary>
	enum EAndroidBrowseViewModelState
	{
		NoConfigured,
		HasConfigured,
		Search,
	}
	
	class BrowseView
		: StateSwitchingFragment<EAndroidBrowseViewModelState, IBrowseViewModel>,
		  View.IOnClickListener,
		  IPeldevioSearchBarListener
	{
		private PeldevioSearchBar searchBar;
		private ImageButton configureButton;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var rootView = inflater.Inflate(Resource.Layout.browse_root_view, container, false);
			// ContainerId tells the state-switching base class which view hosts the child fragment
			// for the current state.
			ContainerId = Resource.Id.browse_root_content;
			// The search bar is a child fragment declared in the root layout, so it is looked up
			// through ChildFragmentManager rather than created here.
			searchBar = (PeldevioSearchBar)ChildFragmentManager.FindFragmentById(Resource.Id.browse_search_bar);
			searchBar.SetSearchBarListener(this);
			rootView.SetOnClickListener(this);
			return rootView;
		}

		protected override Fragment CreateFragmentFor(EAndroidBrowseViewModelState state)
		{
			return state switch
			{
				EAndroidBrowseViewModelState.NoConfigured => new BrowseUnconfiguredView(),
				EAndroidBrowseViewModelState.HasConfigured => new BrowseConfiguredView(),
				EAndroidBrowseViewModelState.Search => new SearchView(),
			};
		}

		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();
			// The hint and search view model are applied only when the bar, the view model and its
			// search view model all exist.
			if (searchBar != null && ViewModel != null && ViewModel.SearchViewModel != null)
			{
				searchBar.SetHint(Context.GetString(Resource.String.search_browse_hint));
				searchBar.SearchViewModel = ViewModel.SearchViewModel;
			}
		}

		// The list of sources and the search below it show the tab's own title.
		protected override string PageTitle => ViewModel?.PageTitle;

		protected override void SetupToolbar(LinearLayout lhs, LinearLayout rhs)
		{
			configureButton = Context.CreateIconToolbarButton(Resource.Drawable.ic_settings_24dp);
			configureButton.SetOnClickListener(this);
			rhs.AddView(configureButton);

			// Runs UpdateState right after the button is created, so its visibility matches the
			// current state.
			UpdateState();
		}

		protected override void TeardownToolbar(LinearLayout lhs, LinearLayout rhs)
		{
			if (configureButton != null)
			{
				rhs.RemoveView(configureButton);
				// The field is nulled after disposal, so later UpdateState calls skip the removed
				// button.
				configureButton.Dispose();
				configureButton = null;
			}
		}

		protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
		{
			propertyChangeHandlers.Add(nameof(IBrowseViewModel.ViewModelState), UpdateState);
		}

		public void OnSearchStateChanged(bool searchIsActive)
		{
			// The fragment state is updated before the search view model is told whether search is
			// active.
			UpdateState();
			ViewModel?.SearchViewModel?.CommandSetSearchActive?.ExecuteIfAble(searchIsActive);
		}
		
		private void UpdateState()
		{
			var state = EAndroidBrowseViewModelState.HasConfigured;
			// An active search wins over the view model's state. For example, with search active
			// and no sources configured, the state is Search, the configure button is hidden and
			// the search bar stays visible.
			if (searchBar?.IsSearchActive ?? false)
			{
				state = EAndroidBrowseViewModelState.Search;
			}
			else
			{
				// Any view model state other than HasConfiguredEndpoints shows the unconfigured
				// screen.
				state = ViewModel.ViewModelState == EBrowseViewModelState.HasConfiguredEndpoints
					? EAndroidBrowseViewModelState.HasConfigured
					: EAndroidBrowseViewModelState.NoConfigured;
			}
					
			MoveToState(state);

			if (configureButton != null)
			{
				var hasConfiguredView = state == EAndroidBrowseViewModelState.HasConfigured;
				configureButton.Visibility = hasConfiguredView ? ViewStates.Visible : ViewStates.Gone;
			}

			// The search bar is hidden only on the unconfigured screen. The configure button is
			// shown only on the configured list.
			var searchVisible = state != EAndroidBrowseViewModelState.NoConfigured;
			searchBar?.SetVisiblity(searchVisible);
		}

		protected override void SetViewModelForState(EAndroidBrowseViewModelState state, Fragment fragment, IBrowseViewModel viewModel)
		{
			// The search fragment receives the nested SearchViewModel. The other states receive
			// the browse view model through the base class.
			if (state == EAndroidBrowseViewModelState.Search)
			{
				if (fragment is SearchView searchView)
				{
					searchView.ViewModel = viewModel.SearchViewModel;				
				}
			}
			else
			{
				base.SetViewModelForState(state, fragment, viewModel);
			}
		}

		public void OnClick(View v)
		{
			// Taps on the root view also arrive here, but only the configure button acts on them.
			if (v == configureButton)
			{
				ViewModel.CommandOpenConfigureMusicSources.ExecuteIfAble();
			}
		}
	}

	/// <summary>
	/// Screen shown when no music sources are set up. Its configure button opens the source
	/// configuration command, and it has no property handlers.
	/// </summary>
	class BrowseUnconfiguredView
		: BaseFragment<IBrowseViewModel>,
		  View.IOnClickListener
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var rootView = inflater.Inflate(Resource.Layout.browse_empty_application, container, false);
			rootView.FindViewById(Resource.Id.configure_button).SetOnClickListener(this);
			return rootView;
		}

		protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
		{
		}

		public void OnClick(View v)
		{
			switch (v.Id)
			{
				case Resource.Id.configure_button:
					ViewModel.CommandOpenConfigureMusicSources.ExecuteIfAble();
					break;
			}
		}
	}

	class BrowseConfiguredView
		: BaseFragment<IBrowseViewModel>
	{
		private RecyclerView recycler;
		private BrowseEditAdapter2 adapter;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// A new RecyclerView is built on each OnCreateView, but the adapter is kept, so its
			// collection and command survive the view being rebuilt.
			recycler = Context.CreateRecyclerViewSupportingStateRestoration();
			recycler.ConfigureNowPlayingBarPadding();

			if (adapter == null)
			{
				adapter = new BrowseEditAdapter2();
			}

			recycler.SetLayoutManager(new LinearLayoutManager(Context, RecyclerView.Vertical, false));
			recycler.SetAdapter(adapter);
			return recycler;
		}

		protected override string PageTitle => ViewModel?.PageTitle;

		protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
		{
		}

		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();

			// Binding needs both the adapter and the view model. If the view model arrives before
			// OnCreateView has made the adapter, nothing is bound here.
			if (adapter != null && ViewModel != null)
			{
				// Tapping an endpoint row runs CommandSelectMediaEndpoint with that row's cell
				// view model.
				adapter.Collection = ViewModel.MediaEndpoints;
				adapter.OnItemClickCommand = ViewModel.CommandSelectMediaEndpoint;
			}
		}
	}

	class CloudPlaylistView : EndpointViewModelFilterableBaseEndpointFragment<ICloudPlaylistRootViewModel>
	{
		protected override string StateViewModelPropertyName => nameof(IEndpointViewModel.EndpointViewModelState);
		protected override BaseFragment<ICloudPlaylistRootViewModel> CreateContentViewFragment() => new CloudPlaylistContentView();

		/// <summary>
		/// In the Error state the fragment gets the problem solutions view model instead of the
		/// root playlist view model.
		/// </summary>
		protected override void SetViewModelForState(EEndpointViewModelState state, Fragment fragment, ICloudPlaylistRootViewModel viewModel)
		{
			if (state == EEndpointViewModelState.Error)
			{
				SetViewModelOnFragment(fragment, viewModel.ProblemSolutionsViewModel);
			}
			else
			{
				base.SetViewModelForState(state, fragment, viewModel);
			}
		}

		protected override void UpdateViewState()
		{
			// The shown fragment follows the view model's EndpointViewModelState directly.
			MoveToState(ViewModel.EndpointViewModelState);
		}

		protected override string PageTitle => ViewModel?.PageTitle;
	}

	class CloudPlaylistAdapter
		: AdaptiveListGridViewAdapter,
		  TextView.IOnEditorActionListener
	{
		private const int kItemTypeNormal = 0;
		private const int kItemTypeEdit = 1;
		private bool editMode;
		
		public CloudPlaylistAdapter(ITagManager tagManager)
			: base(tagManager)
		{
			// Playlists show as list cells without track numbers.
			CellType = ECellType.List;
			ShowTrackNumbers = false;
		}

		public bool EditMode
		{
			get => editMode;
			set
			{
				// Notifying only on a real change avoids rebinding every row when the same value
				// is assigned. Going from false to true rebinds items 0 to ItemCount-1, and the
				// new view type causes edit holders to be created.
				var dataSetChanged = editMode != value;
				
				editMode = value;

				if (dataSetChanged)
				{
					NotifyItemRangeChanged(0, ItemCount);
				}
			}
		}
		public Action<IMediaDatum> DeleteCallback { get; set; }
		public IMvxCommand<RenameCommandParameters> RenameCommand { get; set; }

		public override int GetItemViewType(int position)
		{
			// Every row shares one view type, set by the mode, so toggling EditMode changes all
			// rows together.
			return EditMode ? kItemTypeEdit : kItemTypeNormal;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			if (EditMode)
			{
				var view = LayoutInflater.Inflate(Resource.Layout.browse_playlist_edit_item, parent, false);
				var edit = view.FindViewById<EditText>(Resource.Id.playlist_edit);
				// The adapter listens for keyboard actions on the name field and for clicks on the
				// delete button, and the delete click is routed into OnItemClick.
				edit.SetOnEditorActionListener(this);
				var delete = view.FindViewById(Resource.Id.playlist_delete);
				delete.SetOnClickListener(this);
				return new PeldevioRecyclerViewViewHolder(view);
			}

			return base.OnCreateViewHolder(parent, viewType);
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			if (EditMode)
			{
				// In edit mode a row only puts the playlist title into its editable field. Null
				// items or views are skipped.
				var item = GetItemAt(position);
				var view = holder.ItemView;
				if (item != null && view != null)
				{
					BindItem(view, item);	
				}
				return;
			}
			
			base.OnBindViewHolder(holder, position);
		}

		private void BindItem(View view, IMediaDatum item)
		{
			var edit = view.FindViewById<EditText>(Resource.Id.playlist_edit);
			if (edit != null)
			{
				edit.Text = MediaMetadataTitleValueConverter.Convert(item);
			}
		}
		
		public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
		{
			// Returning false lets the keyboard handle any action other than Done in its default
			// way.
			if (actionId != ImeAction.Done)
			{
				return false;
			}

			if (RenameCommand == null)
			{
				return false;
			}

			// The holder is found from the EditText's parent, so the field must be a direct child
			// of the row's root view.
			var viewHolder = ParentRecyclerView.GetChildViewHolder(v.Parent as View);
			if (viewHolder == null)
			{
				return false;
			}
			var position = viewHolder.BindingAdapterPosition;
			// NoPosition means the holder is not currently bound to an adapter position, so there
			// is no item to rename.
			if (position == AndroidX.RecyclerView.Widget.RecyclerView.NoPosition)
			{
				return false;
			}

			var item = GetItemAt(position);

			var oldName = MediaMetadataTitleValueConverter.Convert(item);
			var newName = v.Text;

			// An unchanged name returns false without running the command. For a playlist titled
			// "Mix" with "Mix" still in the field, nothing is sent.
			if (oldName == newName)
			{
				return false;
			}
			
			var commandParameters = new RenameCommandParameters(item, oldName, newName);
			var result = RenameCommand.ExecuteIfAble(commandParameters);
			// Focus is cleared after the command runs, and the command's result becomes the
			// handled flag.
			v.ClearFocus();
			return result;
		}

		protected override void OnItemClick(int position, View view, IMediaDatum item)
		{
			// Taps on the delete button call DeleteCallback with the row's item. All other taps
			// use the base click behaviour.
			if (view.Id == Resource.Id.playlist_delete)
			{
				DeleteCallback?.Invoke(item);
			}
			else
			{
				base.OnItemClick(position, view, item);	
			}
		}
	}
}
