/*
 * Displays a list of tracks and episodes for a browse endpoint. TracklistView is the host that
 * switches between endpoint states, creates TracklistContentView as its content, and gives the
 * Error state the problem-solutions view model. TracklistContentView fills a RecyclerView from the
 * view model's Snapshot. When the layout has no Sidebar slot, a TracklistHeaderAdapter row is
 * joined above the TracklistAdapter rows. When there is a Sidebar slot, the header is inflated
 * into the sidebar, and separate sidebar buttons are wired. A toolbar edit button turns an
 * ItemTouchHelper on and off, and drag or swipe gestures on it become move or delete commands that
 * index into Snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;

using bravarex.Common;
using bravarex.Controls;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Support;
using bravarex.Core.Support.Extensions;
using bravarex.Core.ValueConverters.MediaMetadata;
using bravarex.Extensions;
using bravarex.ViewUtil;

using CyreTro.Os.App;

namespace bravarex.Browse
{
    internal class TracklistView : EndpointViewModelFilterableBaseEndpointFragment<ITrackListViewModel>
    {
        /// <summary>
        /// This names the same property that UpdateViewState reads, so the two must stay in step.
        /// </summary>
        protected override string StateViewModelPropertyName
        {
            get { return "EndpointViewModelState"; }
        }

        protected override BaseFragment<ITrackListViewModel> CreateContentViewFragment()
        {
            return new TracklistContentView();
        }

        protected override void UpdateViewState()
        {
            MoveToState(ViewModel.EndpointViewModelState);
        }

        protected override void SetViewModelForState(EEndpointViewModelState state, AndroidX.Fragment.App.Fragment fragment, ITrackListViewModel viewModel)
        {
            // The error fragment gets the nested ProblemSolutionsViewModel instead of the track
            // list view model. The early return keeps the base call from assigning the track list
            // view model over it.
            if (state == EEndpointViewModelState.Error)
            {
                SetViewModelOnFragment<Core.Browse.ViewModels.ProblemSolutions.IProblemSolutionsViewModel>(fragment, viewModel.ProblemSolutionsViewModel);

                return;
            }

            base.SetViewModelForState(state, fragment, viewModel);
        }

        protected override string PageTitle
        {
            get
            {
                // This yields an empty title, not null, before a view model is set.
                return ViewModel?.PageTitle ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// A single-row header adapter built on view_tracklist_header. ConfigureView first runs the
    /// optional layout hook, then sends clicks on the play, actions and order buttons to host.
    /// </summary>
    internal class TracklistHeaderAdapter : RecyclerViewHeaderAdatper
    {
        private readonly View.IOnClickListener host;
        private readonly Action<View> configureHeaderLayout;

        public TracklistHeaderAdapter(LayoutInflater inflater, Action<View> configureHeaderLayout, Action<View> headerUpdateCallback, View.IOnClickListener host)
            :base(inflater, headerUpdateCallback)
        {
            this.host = host;
            this.configureHeaderLayout = configureHeaderLayout;
        }

        protected override int HeaderLayoutId
        {
            get { return Resource.Layout.view_tracklist_header; }
        }

        protected override void ConfigureView(View view)
        {
            configureHeaderLayout?.Invoke(view);

            // These lookups are not null-checked, so the header layout must contain all three ids.
            view.FindViewById(Resource.Id.ButtonHeaderPlay).SetOnClickListener(host);
            view.FindViewById(Resource.Id.ImageViewHeaderActions).SetOnClickListener(host);
            view.FindViewById(Resource.Id.ButtonHeaderOrder).SetOnClickListener(host);
        }
    }

    internal class TracklistAdapter : PeldevioRecyclerViewAdapter<IMediaDatum>
    {
        /// <summary>
        /// These are view type ids. An episode maps to 1 and anything else maps to 0.
        /// </summary>
        private const int kTracklCellType = 0;
        private const int kEpisodeCellType = 1;

        private readonly ITagManager tagManager;

        public bool ShowTrackNumbers { get; set; } = true;
        public bool ShowTrackArtwork { get; set; } = true;

        public TracklistAdapter(ITagManager tagManager)
        {
            this.tagManager = tagManager;
        }

        public MvvmCross.Commands.IMvxCommand<IMediaDatum> OnItemActionsPressCommand { get; set; }

        public override int GetItemViewType(int position)
        {
            var item = GetItemAt(position);
            // For example, an episode item returns 1, and OnCreateViewHolder then inflates
            // cell_episode for it.
            return item.IsEpisode() ? kEpisodeCellType : kTracklCellType;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View result = null;

            if (viewType == kTracklCellType)
            {
                result = LayoutInflater.Inflate(Resource.Layout.cell_track, parent, false);
            }
            else
            {
                // Any view type other than 0 gets the episode cell.
                result = LayoutInflater.Inflate(Resource.Layout.cell_episode, parent, false);
            }

            // The whole cell and its menu icon share this adapter as their listener. OnItemClick
            // separates the two by the clicked view's id. Both cell layouts must contain
            // ImageViewMenu, because that lookup is not null-checked.
            result.SetOnClickListener(this);
            result.FindViewById(Resource.Id.ImageViewMenu).SetOnClickListener(this);

            var holder = new PeldevioRecyclerViewViewHolder(result);
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = GetItemAt(position);

            View view = holder.ItemView;

            // The cell kind is worked out again from the item so that the binding matches the
            // layout chosen in OnCreateViewHolder.
            bool isEpisode = GetItemViewType(position) == kEpisodeCellType;
            // Both display flags are read only here, at bind time. Setting ShowTrackArtwork or
            // ShowTrackNumbers does not by itself rebind rows that are already shown.
            DatumItemBinding.EArtworkVisibility artworkVisibility = ShowTrackArtwork ? DatumItemBinding.EArtworkVisibility.AlwaysShow : DatumItemBinding.EArtworkVisibility.Hide;
            DatumItemBinding.Bind(view, tagManager, item, isEpisode, artworkVisibility, ShowTrackNumbers);
            
            bool canPlayis = item.CanPlay();
            // Playable items get primary-coloured subtitle text and the selectable background;
            // other items get secondary text and the standard background. The subtitle is coloured
            // only if the cell has one.
            view.FindViewById<TextView>(Resource.Id.TextViewSubtitle)?.SetTextColor(view.Context.GetColour(canPlayis ? Resource.Color.peldevio_colour_light_primary_text : Resource.Color.peldevio_colour_light_secondary_text));
            view.SetBackgroundResource(canPlayis ? Resource.Color.peldevio_colour_cell_selectable : Resource.Color.peldevio_colour_cell_standard);
        }

        protected override void OnItemClick(int position, View view, IMediaDatum item)
        {
            if (view.Id == Resource.Id.ImageViewMenu)   // notify that menu button having been pressed rather than item itself having been pressed
            {
                OnItemActionsPressCommand?.ExecuteIfAble(item);

                return;
            }

            base.OnItemClick(position, view, item);
        }
    }

    /// <summary>
    /// A track list content fragment that keeps its adapters in fields, switches between header-row
    /// and sidebar layouts, and toggles drag and swipe editing.
    /// </summary>
    internal class TracklistContentView : BaseFragment<ITrackListViewModel>, View.IOnClickListener
    {
        private RecyclerView contentRecycler;
        private TracklistAdapter adapter;
        private RecyclerViewHeaderAdatper headerAdapter;
        /// <summary>
        /// This is true while drag-to-reorder and swipe-to-delete are attached. The toolbar button
        /// flips it, and it is forced to false when editing stops being allowed.
        /// </summary>
        private bool editMode;
        private Button toolbarHeaderButton;

        /// <summary>
        /// One tag manager per fragment, passed to the adapter and used by every row binding.
        /// </summary>
        private ITagManager tagManager = new TagManager();

        private ItemTouchHelper itemTouchHelper;
        private PeldevioItemTouchHelperCallback itemTouchCallback;

        /// <summary>
        /// This is non-null only when the layout has a Sidebar slot. UpdateHeaderContents and
        /// UpdateHeader use it to tell which layout mode is active.
        /// </summary>
        private View sidebar = null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.view_tracklist, container, false);

            // The layout variant is detected only by whether the inflated view contains the
            // Sidebar id.
            bool sidebarLayout = view.FindViewById(Resource.Id.Sidebar) != null;

            contentRecycler = view.FindViewById<RecyclerView>(Resource.Id.ListTracks);
            contentRecycler.ConfigureNowPlayingBarPadding();

            // The adapters live in fields and are created only once, so a new view reuses the
            // existing collection and commands.
            if (adapter == null)
                adapter = new TracklistAdapter(tagManager);

            if (!sidebarLayout && headerAdapter == null)
                headerAdapter = new TracklistHeaderAdapter(inflater, ConfigureHeaderLayout, UpdateHeader, this);

            // ConcatAdapter puts the header row first, followed by the track rows. In the sidebar
            // layout, the track adapter is used alone.
            contentRecycler.SetAdapter(!sidebarLayout
                ? new ConcatAdapter(headerAdapter, adapter)
                : (RecyclerView.Adapter)adapter
            );

            contentRecycler.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));

            if (sidebarLayout)
            {
                var stubContentSlot = view.FindViewById<FrameLayout>(Resource.Id.Sidebar);

                // Because attachToRoot is true, Inflate returns the FrameLayout slot rather than
                // the header itself. FindViewById on sidebar still works because it searches the
                // slot's children.
                sidebar = inflater.Inflate(Resource.Layout.view_tracklist_header, stubContentSlot, true);
                ConfigureHeaderLayout(sidebar);

                // The header's own buttons are hidden because the sidebar layout supplies separate
                // FromSidebar buttons. Those are looked up on the root view, not on the sidebar.
                int[] hideThese = { Resource.Id.ButtonHeaderPlay, Resource.Id.ImageViewHeaderActions, Resource.Id.ButtonHeaderOrder };
                ApplyTo(sidebar, hideThese, (btn) => btn.Visibility = ViewStates.Gone);

                int[] adjustThese = { Resource.Id.TextViewHeaderTitle, Resource.Id.TextViewHeaderSubtitle, Resource.Id.TextViewHeaderCount };
                ApplyTo<TextView>(sidebar, adjustThese, (lbl) => lbl.Gravity = GravityFlags.Left);
                // This lets the subtitle wrap over several lines in the sidebar.
                sidebar.FindViewById<TextView>(Resource.Id.TextViewHeaderSubtitle).SetSingleLine(false);

                int[] makeThesePressable = { Resource.Id.ButtonHeaderPlayFromSidebar, Resource.Id.ImageViewHeaderActionsFromSidebar, Resource.Id.ButtonHeaderOrderFromSidebar };
                ApplyTo(view, makeThesePressable, (v) => v.SetOnClickListener(this));
            }

            var redBackground = new ColorDrawable(Color.Red);
            var trashIcon = Context.GetDrawable(Resource.Drawable.svg_ic_delete_24dp);

            // The callback is built here but is attached only when UpdateItemTouchHelper turns on
            // edit mode. The reorder handler works on ContentAdapter, so it sees track rows only,
            // without the header.
            this.itemTouchCallback = new PeldevioItemTouchHelperCallback(!sidebarLayout,
                new SnapshotBackedReorderHandler<IMediaDatum>(this.OnItemReordered, this.ContentAdapter),
                new PeldevioSwipeToDeleteHandler(this.OnItemDeleted, redBackground, trashIcon)
            );

            return view;
        }

        protected RecyclerViewHeaderAdatper HeaderAdapter
        {
            get { return headerAdapter; }
        }

        protected PeldevioRecyclerViewAdapter<IMediaDatum> ContentAdapter
        {
            get { return adapter; }
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ITrackListViewModel.Datum), UpdateHeaderContents); // need to update header
            propertyChangeHandlers.Add(nameof(ITrackListViewModel.CanPerformContentSorting), UpdateHeaderContents);      // can now show sort button in header
            propertyChangeHandlers.Add(nameof(ITrackListViewModel.ShowTrackArtwork), UpdateAdapterSettings);
            propertyChangeHandlers.Add(nameof(ITrackListViewModel.ShowTrackNumbers), UpdateAdapterSettings);
            // A new snapshot replaces the adapter's collection and reassigns its commands.
            propertyChangeHandlers.Add(nameof(ITrackListViewModel.Snapshot), UpdateAdapter);
            propertyChangeHandlers.Add(nameof(ITrackListViewModel.CanEditContents), UpdateCanEditContents);
            propertyChangeHandlers.Add(nameof(ITrackListViewModel.FilterModeActive), UpdateCanEditContents);
        }

        private void UpdateHeaderContents()
        {
            // In the header-row layout, the header adapter is given UpdateHeader as its update
            // callback. In the sidebar layout, the sidebar is updated directly.
            headerAdapter?.TriggerHeaderUpdate();

            if (sidebar != null)
            {
                UpdateHeader(sidebar);
                // UpdateHeader hides the sort button in sidebar mode, so the sidebar's own sort
                // button on the root view is shown or hidden here instead.
                View.FindViewById(Resource.Id.ButtonHeaderOrderFromSidebar).Visibility = ViewModel.CanPerformContentSorting ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        protected override void SetupToolbar(LinearLayout lhs, LinearLayout rhs)
        {
            // The edit button is added only if editing is allowed when the toolbar is set up.
            // Later changes only show or hide it, in UpdateCanEditContents.
            if (ViewModel != null && ViewModel.CanEditContents)
            {
                toolbarHeaderButton = Context.CreateTextToolbarButton(Resource.String.common_toolbar_button_edit);
                toolbarHeaderButton.SetOnClickListener(this);
                lhs.AddView(toolbarHeaderButton);
            }
        }

        protected override void TeardownToolbar(LinearLayout lhs, LinearLayout rhs)
        {
            if (toolbarHeaderButton != null)
            {
                lhs.RemoveView(toolbarHeaderButton);
                // Clearing the field makes OnClick's reference check and UpdateCanEditContents
                // skip the removed button.
                toolbarHeaderButton.Dispose();
                toolbarHeaderButton = null;
            }
        }

        private void ConfigureHeaderLayout(View view)
        {
        }

        private void UpdateAdapterSettings()
        {
            if (adapter != null)
            {
                // Rows pick up these flags only the next time they are bound.
                adapter.ShowTrackNumbers = ViewModel.ShowTrackNumbers;
                adapter.ShowTrackArtwork = ViewModel.ShowTrackArtwork;
            }
        }

        private void UpdateAdapter()
        {
            if (adapter != null)
            {
                adapter.Collection = ViewModel.Snapshot;
                // Row taps run CommandPlay, and menu icon taps run CommandShowActions, both with
                // the tapped item.
                adapter.OnItemClickCommand = ViewModel.CommandPlay;
                adapter.OnItemActionsPressCommand = ViewModel.CommandShowActions;
            }
        }

        private void UpdateHeader(View view)
        {
            // The header can be built before a view model is assigned. In that case it is left as
            // inflated.
            if (ViewModel == null)
                return;

            IMediaDatum datum = ViewModel.Datum;
            TextView headerTitle = view.FindViewById<TextView>(Resource.Id.TextViewHeaderTitle);
            if (headerTitle != null)
                headerTitle.Text = MediaMetadataTitleValueConverter.Convert(datum);
            TextView headerSubtitle = view.FindViewById<TextView>(Resource.Id.TextViewHeaderSubtitle);
            if (headerSubtitle != null)
                headerSubtitle.Text = MediaMetadataSubtitleValueConverter.Convert(datum, false);
            TextView headerMeta = view.FindViewById<TextView>(Resource.Id.TextViewHeaderCount);
            if (headerMeta != null)
                headerMeta.Text = MediaMetadataCountValueConverter.Convert(datum);

            // The converter reports whether thumbnails should be hidden, so its result is negated.
            // When thumbnails are shown, the single artwork view is set to Invisible, which keeps
            // its space, and its path is cleared while the tile grid shows the datum. Otherwise
            // the grid is set to Gone and the artwork view gets the large artwork path.
            bool showArtworkThumbnails = !MediaMetadataArtworkThumbnailsShouldHideValueConverter.Convert(datum);

            // Neither view is null-checked, so both header layouts must contain these ids.
            var headerArtwork = view.FindViewById<ImageView>(Resource.Id.ImageViewHeaderArtwork);
            var headerItemTiles = view.FindViewById<ItemImageGrid>(Resource.Id.ControlItemTiles);
            string largeArtworkPath = MediaMetadataArtworkValueConverter.Convert(datum, EDesiredArtworkQuality.Default, false);

            if (showArtworkThumbnails)
            {
                headerArtwork.Visibility = ViewStates.Invisible;
                headerItemTiles.Visibility = ViewStates.Visible;

                headerArtwork.SetNewImagePath(string.Empty, false, Resource.Drawable.svg_ic_playlists_80dp, Resource.Drawable.svg_ic_playlists_80dp);
                headerItemTiles.Datum = datum;
            }
            else
            {
                headerItemTiles.Visibility = ViewStates.Gone;
                headerArtwork.Visibility = ViewStates.Visible;

                headerArtwork.SetNewImagePath(largeArtworkPath, false, Resource.Drawable.svg_ic_playlists_80dp, Resource.Drawable.svg_ic_playlists_80dp);
                headerItemTiles.Datum = null;
            }

            var headerImage = view.FindViewById<ImageView>(Resource.Id.ImageViewHeaderImage);
            headerImage.SetNewImagePath(largeArtworkPath, true, Resource.Drawable.svg_ic_playlists_80dp, Resource.Drawable.svg_ic_playlists_80dp);

            View sortButton = view.FindViewById(Resource.Id.ButtonHeaderOrder);
            bool inSidebar = this.sidebar != null;
            // For example, if CanPerformContentSorting is true in sidebar mode, this header button
            // is Gone, and UpdateHeaderContents shows the sidebar's sort button instead.
            ViewStates visibilityForSortingButton = ViewModel.CanPerformContentSorting && !inSidebar
                ? ViewStates.Visible
                : ViewStates.Gone;

            if (sortButton != null)
                sortButton.Visibility = visibilityForSortingButton;
        }

        public virtual void OnClick(View v)
        {
            // The toolbar button is matched by reference before the id checks, because it has no
            // id that the checks below handle.
            if (v == toolbarHeaderButton)
            {
                // Going from false to true creates and attaches a new touch helper. Going back to
                // false detaches it and disposes of it.
                editMode = !editMode;

                toolbarHeaderButton.SetEditButtonText(editMode);
                UpdateItemTouchHelper();

                return;
            }

            // Each header action has two ids, one for the header row and one for the sidebar, and
            // both ids lead to the same command.
            if (v.Id == Resource.Id.ButtonHeaderPlay || v.Id == Resource.Id.ButtonHeaderPlayFromSidebar)
            {
                ViewModel.CommandPlay.ExecuteIfAble();
            }
            else if (v.Id == Resource.Id.ImageViewHeaderActions || v.Id == Resource.Id.ImageViewHeaderActionsFromSidebar)
            {
                ViewModel.CommandShowActions.ExecuteIfAble();
            }
            else if (v.Id == Resource.Id.ButtonHeaderOrder || v.Id == Resource.Id.ButtonHeaderOrderFromSidebar)
            {
                ViewModel.CommandShowSortingOptions.ExecuteIfAble();
            }
        }

        private void UpdateCanEditContents()
        {
            if (toolbarHeaderButton != null)
                toolbarHeaderButton.Visibility = ViewModel.CanEditContents ? ViewStates.Visible : ViewStates.Gone;

            // Losing edit permission forces edit mode off and detaches the touch helper. Regaining
            // permission leaves edit mode off until the button is pressed.
            if (!ViewModel.CanEditContents)
            {
                editMode = false;

                toolbarHeaderButton?.SetEditButtonText(editMode);
                UpdateItemTouchHelper();
            }
        }

        private void UpdateItemTouchHelper()
        {
            // The callback is null until OnCreateView has run, so toggling before then does
            // nothing.
            if (this.itemTouchCallback != null)
            {
                if (editMode)
                {
                    itemTouchHelper = new ItemTouchHelper(this.itemTouchCallback);
                    itemTouchHelper.AttachToRecyclerView(contentRecycler);
                }
                else
                {
                    // Attaching to null detaches the helper from the recycler it was attached to.
                    itemTouchHelper?.AttachToRecyclerView(null);
                    itemTouchHelper?.Dispose();
                    itemTouchHelper = null;
                }
            }
        }

        /// <summary>
        /// The from and to values index into Snapshot. For example, dragging row 2 to row 0 moves
        /// Snapshot[2]. The command's result goes back to the reorder handler, and the result is
        /// false when there is no view model.
        /// </summary>
        private bool OnItemReordered(int from, int to)
        {
            if (ViewModel == null)
                return false;

            // Only one item is moved per gesture, but MoveCommandParameters takes a collection.
            var movedItems = new[] { ViewModel.Snapshot[from] }; // get tracks currently being moved
            var moveParameters = new MoveCommandParameters(movedItems, from, to);

            return ViewModel.CommandMoveTrackItems.ExecuteIfAble(moveParameters);
        }

        private void OnItemDeleted(int atIndex)
        {
            if (ViewModel != null)
            {
                var deletedItems = new[] { ViewModel.Snapshot[atIndex] }; // get track currently being deleted
                // The explicit IEnumerable type argument selects the ExecuteIfAble overload that
                // matches the command's parameter type.
                ViewModel.CommandDeleteTrackItem.ExecuteIfAble<System.Collections.IEnumerable>(deletedItems);
            }
        }

        /// <summary>
        /// The untyped overload applies to plain Views. The generic overload lets callers use typed
        /// members such as TextView.Gravity.
        /// </summary>
        private static void ApplyTo(View host, int[] viewIds, Action<View> modifier)
            => ApplyToAny(host, viewIds, modifier);

        private static void ApplyTo<TView>(View host, int[] viewIds, Action<TView> modifier)
            where TView : View
            => ApplyToAny(host, viewIds, modifier);

        private static void ApplyToAny<TView>(View host, int[] viewIds, Action<TView> modifier)
            where TView : View
        {
            foreach (int viewId in viewIds)
            {

                // An id that is missing under host gives null and is skipped, so one id list can
                // be applied to layouts that lack some of the views.
                var view = host.FindViewById<TView>(viewId);
                if (view != null)
                    modifier(view);
            }
        }
    }
}
