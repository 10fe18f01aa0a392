/*
 * Shows the playback queue as a list whose header adapter is placed before the queue item adapter
 * in one ConcatAdapter, with edit, select-all, shuffle and repeat buttons added to the toolbar in
 * SetupToolbar and removed in TeardownToolbar. View model property changes are routed by name to
 * the Update methods, each of which refreshes one part of the screen. Turning edit mode on
 * attaches the drag helper, swaps the toolbar buttons and slides in a header with delete,
 * favourite and playlist actions whose labels and tints follow the selection counts. A drag ends
 * in ReorderDelegate, which turns adapter positions into ranges and runs the reorder command.
 * Clicks are dispatched to view model commands.
 */
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Transitions;
using Core.Common.Support;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Queue;
using bravarex.Core.Queue.ViewModels;
using bravarex.Core.Queue.ViewModels.Helpers;
using bravarex.Extensions;
using bravarex.ViewUtil;
using Range = Core.Common.Support.Range;

namespace bravarex.Queue;

internal class QueueContentView : BaseFragment<IQueueViewModel>, View.IOnClickListener
{
    private RecyclerView? recycler;
    private QueueContentAdapter? adapter;
    private View? editHeaderLayout;
    private ItemTouchHelper? itemTouchHelper;
    private QueueDetailsHeaderAdapter? headerAdapter;
    private Button? editButton;
    private Button? selectAllButton;
    private ImageButton? shuffleButton;
    private ImageButton? repeatButton;
    /// <summary>
    /// Loaded in OnViewCreated and read only by the edit header action updates; they are null
    /// before that.
    /// </summary>
    private ColorStateList? buttonEnabledTint;
    private ColorStateList? buttonDisabledTint;

    protected override string PageTitle => ViewModel?.PageTitle ?? string.Empty;
    
    public override View OnCreateView(
        LayoutInflater inflater,
        ViewGroup? container,
        Bundle? savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.queue_fragment_contents, container, false)!;

        recycler = view.FindViewById<RecyclerView>(Resource.Id.recycler);
        editHeaderLayout = view.FindViewById(Resource.Id.edit_header);

        // Edit mode header controls.
        view.FindViewById(Resource.Id.cta_delete)!.SetOnClickListener(this);
        view.FindViewById(Resource.Id.cta_favourite)!.SetOnClickListener(this);
        view.FindViewById(Resource.Id.cta_my_playlist)!.SetOnClickListener(this);

        recycler!.SetLayoutManager(new LinearLayoutManager(Context)!);

        // The ??= keeps the same adapters across view recreation, so they are reattached to each
        // new RecyclerView.
        adapter ??= new QueueContentAdapter();
        headerAdapter ??= new QueueDetailsHeaderAdapter(inflater, UpdateHeader);

        // ConcatAdapter combines two pre-existing, independently functioning adapters into one.
        // In this case, the main queue items, and a dedicated header/footer.
        var concatAdapter = new ConcatAdapter(headerAdapter, adapter);
        
        recycler.SetAdapter(concatAdapter);
        
        // Created here but not attached; UpdateEditMode attaches it only while edit mode is on, so
        // drags are possible only then.
        itemTouchHelper = PeldevioItemTouchHelperCallback.CreateTouchHelper(true,
            new QueueReorderHandler(ReorderDelegate, adapter),
            new NoSwipeHandler());
        
        return view;
    }

    public override void OnViewCreated(View view, Bundle? savedInstanceState)
    {
        base.OnViewCreated(view, savedInstanceState);

        buttonEnabledTint = ContextCompat.GetColorStateList(Context!, Resource.Color.peldevio_gold)!;
        buttonDisabledTint = ContextCompat.GetColorStateList(Context!, Resource.Color.bravarex_inactive_tint)!;
    }

    protected override void SetupToolbar(LinearLayout lhs, LinearLayout rhs)
    {
        editButton = Context!.CreateTextToolbarButton(Resource.String.action_Edit);
        editButton.SetOnClickListener(this);
        rhs.AddView(editButton);

        selectAllButton = Context.CreateTextToolbarButton(Resource.String.action_Select_All);
        selectAllButton.SetOnClickListener(this);

        // Converts 48 dp to pixels, e.g. 96 px on a screen with a density of 2.0; the same params
        // object is shared by the shuffle and repeat buttons.
        var layoutParams = new LinearLayout.LayoutParams(
            (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 48.0f, Context.Resources!.DisplayMetrics)!,
            ViewGroup.LayoutParams.WrapContent);

        shuffleButton = Context.CreateIconToolbarButton(Resource.Drawable.shuffle);
        shuffleButton.LayoutParameters = layoutParams;
        shuffleButton.SetOnClickListener(this);

        repeatButton = Context.CreateIconToolbarButton(Resource.Drawable.repeat);
        repeatButton.LayoutParameters = layoutParams;
        repeatButton.SetOnClickListener(this);

        lhs.AddView(selectAllButton);
        lhs.AddView(shuffleButton);
        lhs.AddView(repeatButton);

        // Restore UI button states (from queue state).
        UpdateShuffleButton();
        UpdateRepeatButton();
        UpdateSelectionButton();
        UpdateEditMode();
    }

    /// <summary>
    /// Each button is removed from the side it was added to and then nulled, so later Update calls
    /// skip it through their null checks.
    /// </summary>
    protected override void TeardownToolbar(LinearLayout lhs, LinearLayout rhs)
    {
        if (editButton is not null)
        {
            rhs.RemoveView(editButton);
            editButton.Dispose();
            editButton = null;
        }

        if (selectAllButton is not null)
        {
            lhs.RemoveView(selectAllButton);
            selectAllButton.Dispose();
            selectAllButton = null;
        }

        if (shuffleButton is not null)
        {
            lhs.RemoveView(shuffleButton);
            shuffleButton.Dispose();
            shuffleButton = null;
        }

        if (repeatButton is not null)
        {
            lhs.RemoveView(repeatButton);
            repeatButton.Dispose();
            repeatButton = null;
        }
    }

    public override void OnStart()
    {
        base.OnStart();

        if (ViewModel is not null && ViewModel.FollowMode)
        {
            // Clamped so an index of -1 scrolls to 0 and an index past the end scrolls to
            // QueueItemCount.
            var currentIndex = Math.Clamp(ViewModel.CurrentlyPlayingItemIndex, 0, ViewModel.QueueItemCount);
            recycler?.ScrollToPosition(currentIndex);
        }
    }

    /// <summary>
    /// Passed to the header adapter as its bind callback; it fills the header's text view with the
    /// current QueueInfoText.
    /// </summary>
    private void UpdateHeader(View view)
    {
        if (ViewModel is null)
        {
            return;
        }

        var infoText = view.FindViewById<TextView>(Resource.Id.text);
        if (infoText is not null)
        {
            infoText.Text = ViewModel.QueueInfoText;
        }
    }

    public void OnClick(View? v)
    {
        // Handler gates against view destroyed.
        if (ViewModel is null)
        {
            return;
        }

        // Edit header actions are matched by view id; toolbar buttons are built in code and
        // matched by reference.
        if (v!.Id == Resource.Id.cta_delete)
        {
            ViewModel.CommandDelete.ExecuteIfAble();
        }
        else if (v.Id == Resource.Id.cta_favourite)
        {
            // ShowUnFavouriteAction picks which of the two commands the one favourite button runs.
            if (ViewModel.ShowUnFavouriteAction)
            {
                ViewModel.CommandUnFavourite.ExecuteIfAble();
            }
            else
            {
                ViewModel.CommandFavourite.ExecuteIfAble();
            }
        }
        else if (v.Id == Resource.Id.cta_my_playlist)
        {
            ViewModel.CommandAddToKloudPlaylists.ExecuteIfAble();
        }
        else if (v == editButton)
        {
            // Passes the inverse of the current EditMode, so the button toggles it.
            ViewModel.CommandSetEditMode.ExecuteIfAble(!ViewModel.EditMode);
        }
        else if (v == shuffleButton)
        {
            ViewModel.CommandToggleShuffle.ExecuteIfAble();
        }
        else if (v == repeatButton)
        {
            ViewModel.CommandToggleRepeat.ExecuteIfAble();
        }
        else if (v == selectAllButton)
        {
            if (ViewModel!.AllSelected)
            {
                ViewModel.CommandDeselectAllQueueItems.ExecuteIfAble();
            }
            else
            {
                ViewModel.CommandSelectAllQueueItems.ExecuteIfAble();
            }

            // Individual item update events are only fired from a JS shim, which is not used in Maui.
            adapter?.NotifyItemRangeChanged(0, adapter?.ItemCount ?? 0);
        }
    }

    /// <summary>
    /// Returning false rejects the move before any command runs. With a preset header at 3 whose
    /// Offsets has length 2 moving to 5, the old range starts at 4 with length 2 and the new range
    /// starts at 5 with length 2; with a QueueItemCount of 6, 5 + 2 = 7 is over the count and the
    /// move is rejected.
    /// </summary>
    public bool ReorderDelegate(int oldPosition, int newPosition)
    {
        // Reorder queue item.
        var reorderedItem = adapter!.GetItemAt(oldPosition);

        // By default, range for an individual item is just based on its adapter position.
        var oldRange = new Range(oldPosition, 1);
        var newRange = new Range(newPosition, 1);

        // If item is a Preset, account for the fact that a Preset currently consists of two queue items,
        // a header and the actual track.
        if (reorderedItem is IQueueItemHeader header)
        {
            // The old range starts one past the header's position, so the header row itself is
            // skipped, and it covers as many items as the header has offsets.
            oldRange = new Range(oldPosition + 1, header.Offsets.Length);
            newRange = new Range(newPosition, header.Offsets.Length);
        }

        // Quick check: too far left.
        if (newRange.Start < 0)
        {
            return false;
        }

        // Quick check: too far right (either due to Preset or destination offset).
        if (newRange.Start + newRange.Length > ViewModel!.QueueItemCount)
        {
            return false;
        }

        // The map carries both ranges to the view model, which does the reorder in response to
        // CommandReorder.
        var map = new ReorderMap(oldRange, newRange);
        ViewModel.CommandReorder.ExecuteIfAble(map);

        return true;
    }

    /// <summary>
    /// Each entry maps a view model property name to the method that refreshes the views tied to
    /// it.
    /// </summary>
    protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
    {
        propertyChangeHandlers.Add(nameof(IQueueViewModel.QueueItems), UpdateAdapter);
        propertyChangeHandlers.Add(nameof(IQueueViewModel.SelectedCount), UpdateEditModeActions);

        propertyChangeHandlers.Add(nameof(IQueueViewModel.FavouritableSelectedPresetsCount), UpdateFavouriteEditModeAction);

        propertyChangeHandlers.Add(nameof(IQueueViewModel.EditMode), UpdateEditMode);
        propertyChangeHandlers.Add(nameof(IQueueViewModel.AllSelected), UpdateSelectionButton);
        propertyChangeHandlers.Add(nameof(IQueueViewModel.Shuffle), UpdateShuffleButton);
        propertyChangeHandlers.Add(nameof(IQueueViewModel.Repeat), UpdateRepeatButton);

        propertyChangeHandlers.Add(nameof(IQueueViewModel.QueueInfoText), UpdateHeaderContents);
    }

    private void UpdateHeaderContents()
    {
        headerAdapter?.TriggerHeaderUpdate();
    }

    /// <summary>
    /// Replaces the adapter's whole collection and rebinds the item click and actions commands to
    /// the current view model.
    /// </summary>
    private void UpdateAdapter()
    {
        if (adapter is not null)
        {
            adapter.Collection = ViewModel!.QueueItems;
            adapter.ParentViewModel = ViewModel;
            adapter.OnItemClickCommand = ViewModel.CommandPlayPreset;
            adapter.OnItemActionsPressCommand = ViewModel.CommandShowActions;
        }
    }

    private void UpdateSelectionButton()
    {
        if (selectAllButton is not null)
        {
            selectAllButton.SetSelectAllButtonText(ViewModel?.AllSelected ?? false);
        }
    }

    /// <summary>
    /// Dereferences ViewModel, editButton and itemTouchHelper without checks, so it is only valid
    /// once the toolbar is set up and the view is created.
    /// </summary>
    private void UpdateEditMode()
    {
        var editMode = ViewModel!.EditMode;
        
        if (adapter is not null)
        {
            adapter.EditMode = editMode;
        }

        // Toggle touch helper - on requests drag ops attach callbacks to the rv.
        if (editMode)
        {
            // Passing null detaches the helper, which turns drag reordering off outside edit mode.
            itemTouchHelper!.AttachToRecyclerView(recycler);
        }
        else
        {
            itemTouchHelper!.AttachToRecyclerView(null);
        }
        
        // Update visibility of Controls.
        editButton!.SetEditButtonText(editMode);

        if (selectAllButton is not null)
        {
            selectAllButton.Visibility = editMode ? ViewStates.Visible : ViewStates.Gone;
        }

        // Shuffle and repeat are shown only outside edit mode, the reverse of select-all.
        var buttonVisibility = editMode ? ViewStates.Gone : ViewStates.Visible;
        
        if (shuffleButton is not null)
        {
            shuffleButton.Visibility = buttonVisibility;
        }

        if (repeatButton is not null)
        {
            repeatButton.Visibility = buttonVisibility;
        }

        // Runs on every edit mode update, including the initial one from SetupToolbar.
        ViewModel.CancelCurrentFollowModeActivation();
        
        UpdateHeaderContainerVisibility(editMode);
    }

    private void UpdateHeaderContainerVisibility(bool isInEditMode)
    {
        if (editHeaderLayout is null)
        {
            return;
        }

        ViewStates newState = isInEditMode ? ViewStates.Visible : ViewStates.Gone;

        // Leaving early when the state is unchanged avoids running the slide when nothing moves.
        if (editHeaderLayout.Visibility == newState)
        {
            return;
        }
        
        // Animate transition.
        var transition = new Slide((int)GravityFlags.Top);
        
        // BeginDelayedTransition animates the visibility change made after it, which is why the
        // Visibility assignment comes last; the 300 ms slide targets only the edit header.
        transition.SetDuration(300L);
        transition.AddTarget(editHeaderLayout);
        
        TransitionManager.BeginDelayedTransition(this.View as ViewGroup, transition);

        editHeaderLayout.Visibility = newState;
    }

    private void UpdateFavouriteEditModeAction()
    {
        var ctaIcon = View!.FindViewById<ImageView>(Resource.Id.cta_favourite_icon);
        
        var ctaLabel = View.FindViewById<TextView>(Resource.Id.cta_favourite_text);

        if (ctaLabel is not null)
        {
            // Favourite takes priority: with two favouritable and one unfavouritable preset
            // selected the label reads "Favourite (2)"; with neither, the plain label gets the
            // disabled tint.
            if (ViewModel!.FavouritableSelectedPresetsCount > 0)
            {
                ctaLabel.Text = string.Format("Favourite ({0})", ViewModel!.FavouritableSelectedPresetsCount);
                ctaIcon!.SetImageResource(Resource.Drawable.favourite_add);
                ImageViewCompat.SetImageTintList(ctaIcon, buttonEnabledTint);
            }
            else if (ViewModel!.UnfavouritableSelectedPresetsCount > 0)
            {
                ctaLabel.Text = string.Format("Unfavourite ({0})", ViewModel!.UnfavouritableSelectedPresetsCount);
                ctaIcon!.SetImageResource(Resource.Drawable.favourite_remove);
                ImageViewCompat.SetImageTintList(ctaIcon!, buttonEnabledTint);
            }
            else
            {
                ctaLabel.Text = "Favourite";
                ctaIcon!.SetImageResource(Resource.Drawable.favourite_add);
                ImageViewCompat.SetImageTintList(ctaIcon, buttonDisabledTint);
            }
        }
    }

    private void UpdateEditModeActions()
    {
        var deleteIcon = View!.FindViewById<ImageView>(Resource.Id.cta_delete_icon);
        var deleteText = View.FindViewById<TextView>(Resource.Id.cta_delete_text);
        
        if (deleteText is not null)
        {
            // AllSelected is checked first, so a full selection shows "Clear" whatever the count;
            // zero selected shows "Delete" with the disabled tint.
            if (ViewModel!.AllSelected)
            {
                deleteText.Text = "Clear";
                ImageViewCompat.SetImageTintList(deleteIcon, buttonEnabledTint);
            }
            else if (ViewModel!.SelectedCount == 0)
            {
                deleteText.Text = "Delete";
                ImageViewCompat.SetImageTintList(deleteIcon, buttonDisabledTint);
            }
            else
            {
                deleteText.Text = string.Format("Delete ({0})", ViewModel!.SelectedCount);
                ImageViewCompat.SetImageTintList(deleteIcon, buttonEnabledTint);
            }
        }

        var myPlaylistIcon = View.FindViewById<ImageView>(Resource.Id.cta_my_playlist_icon);
        var myPlaylistText = View.FindViewById<TextView>(Resource.Id.cta_my_playlist_text);
        
        if (myPlaylistText is not null)
        {
            // The playlist action shares the selection count: disabled tint at zero, otherwise the
            // count is shown in the label.
            if (ViewModel!.SelectedCount == 0)
            {
                myPlaylistText.Text = "My Playlists";
                ImageViewCompat.SetImageTintList(myPlaylistIcon, buttonDisabledTint);
            }
            else
            {
                myPlaylistText.Text = string.Format("My Playlists ({0})", ViewModel!.SelectedCount);
                ImageViewCompat.SetImageTintList(myPlaylistIcon, buttonEnabledTint);
            }
        }
    }

    private void UpdateShuffleButton()
    {
        var shuffle = ViewModel?.Shuffle ?? false;
        
        if (shuffleButton is not null)
        {
            // Gold marks shuffle as on; with no view model it is treated as off.
            shuffleButton.ImageTintList = ContextCompat.GetColorStateList(Context!, shuffle
                ? Resource.Color.peldevio_gold : Resource.Color.bravarex_active_tint);
        }
    }

    private void UpdateRepeatButton()
    {
        var repeat = ViewModel?.Repeat ?? false;
        
        if (repeatButton is not null)
        {
            repeatButton.ImageTintList = ContextCompat.GetColorStateList(Context!, repeat
                ? Resource.Color.peldevio_gold : Resource.Color.bravarex_active_tint);
        }
    }
}
