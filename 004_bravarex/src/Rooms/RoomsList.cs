/*
 * Holds the room cells and their adapters. One list shows, for each room, its name, model, product
 * image, what is playing and standby; another shows grouped rooms with a standby control and a
 * master marker. Each adapter inflates its layout, creates one holder type and binds by assigning
 * the item's view model to the holder. The holders redraw widgets from handlers keyed by property
 * name and pass button taps to the item's commands. RoomsListAdapter can size cells from the
 * screen width, computed when it is attached and applied as each holder is created.
 */
using System;
using System.Collections.Generic;

using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX.CardView.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using CyreTro.Os.App;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.House.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;


namespace bravarex.Rooms
{
  internal class RoomsListAdapter : bravarex.ViewUtil.PeldevioRecyclerViewAdapter<IRoomViewModel>
  {
    /// <summary>
    /// Divisor scale in HoritzonalRecyclerView mode: a factor below 1 makes each cell wider than an
    /// even split of the screen.
    /// </summary>
    private const float kSizeScaleFactor = 0.75f;
    /// <summary>
    /// -1 is Android's MATCH_PARENT value for a layout width.
    /// </summary>
    private const int kSizeMatchParent = -1;
    /// <summary>
    /// Stays -1 in Grid mode; attaching in HoritzonalRecyclerView mode replaces it with a pixel
    /// width.
    /// </summary>
    private int cellWidth = kSizeMatchParent;

    public enum SizeMode { Grid, HoritzonalRecyclerView }
    public SizeMode SizingMode { get; set; }


    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
      View view = LayoutInflater.Inflate(Resource.Layout.item_room, parent, false);
      // Width is fixed when the holder is created; rebinding never resizes it.
      view.LayoutParameters.Width = cellWidth;

      RoomCellViewHolder viewHolder = new RoomCellViewHolder(view);

      viewHolder.SetOnClickListener(this);

      return viewHolder;
    }


    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
      var item = GetItemAt(position);
      var castedHolder = holder as RoomCellViewHolder;
      if (castedHolder != null)
      {
        castedHolder.ViewModel = item;
      }
    }


    //we work out the items on screen from what the layout mode is set to on the recyclerview
    //then define the width here before the views are created/rebound
    public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
    {
      base.OnAttachedToRecyclerView(recyclerView);

      if (SizingMode == SizeMode.HoritzonalRecyclerView)
      {
        // Example: a 1080 px wide screen with 2 columns gives 1080 / (2 × 0.75) = 720 px per cell,
        // so about one and a half cells show at once.
        float cellWidth = recyclerView.Context.Resources.DisplayMetrics.WidthPixels / (recyclerView.Context.Resources.GetInteger(Resource.Integer.num_roomselection_columns) * kSizeScaleFactor);
        // Truncated to whole pixels, so 720.9 would become 720.
        this.cellWidth = (int)cellWidth;
      }
    }


    public override void OnViewRecycled(Java.Lang.Object holder)
    {
      var castedHolder = holder as RoomCellViewHolder;
      if (castedHolder != null)
      {
        // Dropping the view model leaves the recycled holder without a room until OnBindViewHolder
        // assigns the next one.
        castedHolder.ViewModel = null;
      }
    }
  }
  /// <summary>
  /// Room cell with two buttons of its own; the constructor makes the holder the listener for both
  /// the actions button and the standby button.
  /// </summary>
  internal class RoomCellViewHolder : bravarex.ViewUtil.PeldevioRecyclerViewViewHolder<IRoomViewModel>
    , View.IOnClickListener
  {

    public RoomCellViewHolder(View itemView) : base(itemView)
    {
      itemView.FindViewById(Resource.Id.CellRoom_ShowActionsButton).SetOnClickListener(this);
      itemView.FindViewById(Resource.Id.CellRoom_StandbyButton).SetOnClickListener(this);
    }


    protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
    {
      propertyChangeHandlers.Add("RoomName", UpdateRoomName);
      propertyChangeHandlers.Add("ModelName", UpdateModelName);
      propertyChangeHandlers.Add("IsUsingHighResImage", UpdateProductImageResolution);
      propertyChangeHandlers.Add("ProductImageUri", UpdateProductImage);
      propertyChangeHandlers.Add("IsSelected", UpdateSelectionState);
      propertyChangeHandlers.Add("CurrentlyPlayingTitleText", UpdateNowPlayingTitle);
      propertyChangeHandlers.Add("CurrentlyPlayingSubtitleText", UpdateNowPlayingSubtitle);
      // One method sets both the subtitle's text and its visibility, so it is registered for both
      // properties.
      propertyChangeHandlers.Add("ShouldHideCurrentlyPlayingSubtitle", UpdateNowPlayingSubtitle);
      propertyChangeHandlers.Add("CurrentlyPlayingImageUrl", UpdateNowPlayingArtwork);
      propertyChangeHandlers.Add("RoomQueueEmpty", UpdateQueueEmptyState);
      propertyChangeHandlers.Add("Standby", UpdateStandbyState);
    }


    private void UpdateRoomName()
    {
      ItemView.FindViewById<TextView>(Resource.Id.CellRoom_RoomName).Text = ViewModel.RoomName;
    }


    private void UpdateModelName()
    {
      ItemView.FindViewById<TextView>(Resource.Id.CellRoom_Model).Text = ViewModel.ModelName;
    }


    private void UpdateProductImage()
    {
      ItemView.FindViewById<ImageView>(Resource.Id.CellRoom_ProductImage).SetNewImagePath(ViewModel.ProductImageUri, false, Resource.Drawable.product_image_placeholder, Resource.Drawable.product_image_placeholder);
    }


    private void UpdateProductImageResolution()
    {
      // High-resolution images are stretched to fill the view; others are centred and only scaled
      // down if larger.
      ItemView.FindViewById<ImageView>(Resource.Id.CellRoom_ProductImage).SetScaleType(ViewModel.IsUsingHighResImage ? ImageView.ScaleType.FitXy : ImageView.ScaleType.CenterInside);
    }


    private void UpdateSelectionState()
    {
      // A selected cell's card uses the primary colour, any other the light background colour.
      ItemView.FindViewById<CardView>(Resource.Id.CellRoom_Card)
        .SetCardBackgroundColor(ContextCompat.GetColor(ItemView.Context, ViewModel.IsSelected ? Resource.Color.primary : Resource.Color.primary_lt_bg));
    }


    private void UpdateNowPlayingTitle()
    {
      ItemView.FindViewById<TextView>(Resource.Id.CellRoom_NowPlayingTitle).Text = ViewModel.CurrentlyPlayingTitleText;
    }


    private void UpdateNowPlayingSubtitle()
    {
      var textView = ItemView.FindViewById<TextView>(Resource.Id.CellRoom_NowPlayingSubtitle);
      textView.Text = ViewModel.CurrentlyPlayingSubtitleText;
      textView.Visibility = ViewModel.ShouldHideCurrentlyPlayingSubtitle ? ViewStates.Gone : ViewStates.Visible;
    }


    private void UpdateNowPlayingArtwork()
    {
      var imageView = ItemView.FindViewById<ImageView>(Resource.Id.CellRoom_NowPlayingArtwork);

      var newImagePath = ViewModel.CurrentlyPlayingImageUrl;
      // Only paths beginning with res:Input get the white tint; a web artwork URL gets none, and a
      // null path counts as not tintable.
      bool isTintable = newImagePath?.StartsWith("res:Input") ?? false;
      // Setting null clears any tint left on a reused cell by a previous image.
      imageView.ImageTintList = isTintable ? ContextCompat.GetColorStateList(imageView.Context, Resource.Color.white_color_hint_text) : null;
      imageView.SetNewImagePath(newImagePath
        , false
        , Resource.Drawable.album_art_placeholder
        , Resource.Drawable.album_art_placeholder);
    }


    private void UpdateQueueEmptyState()
    {
      var queueEmptyTextView = ItemView.FindViewById(Resource.Id.CellRoom_QueueEmptyLabel);
      var artwork = ItemView.FindViewById(Resource.Id.CellRoom_NowPlayingArtwork);
      var nowPlayingTitle = ItemView.FindViewById(Resource.Id.CellRoom_NowPlayingTitle);
      var nowPlayingSubtitle = ItemView.FindViewById(Resource.Id.CellRoom_NowPlayingSubtitle);

      // An empty queue hides artwork, title and subtitle and shows the empty label.
      // UpdateNowPlayingSubtitle also sets the subtitle's visibility, so whichever handler runs
      // last decides it.
      var useQueueEmptyState = ViewModel.RoomQueueEmpty;
      artwork.Visibility = useQueueEmptyState ? ViewStates.Gone : ViewStates.Visible;
      nowPlayingTitle.Visibility = useQueueEmptyState ? ViewStates.Gone : ViewStates.Visible;
      nowPlayingSubtitle.Visibility = useQueueEmptyState ? ViewStates.Gone : ViewStates.Visible;

      queueEmptyTextView.Visibility = ViewModel.RoomQueueEmpty ? ViewStates.Visible : ViewStates.Gone;
    }


    private void UpdateStandbyState()
    {
      // Any value other than eActive gets the standby-off tint.
      bool active = ViewModel.Standby == EStandby.eActive;

      var standbyButton = ItemView.FindViewById<ImageButton>(Resource.Id.CellRoom_StandbyButton);
      standbyButton.ImageTintList = ContextCompat.GetColorStateList(ItemView.Context, active ? Resource.Color.white_color_hint_text : Resource.Color.standby_off_color);
    }


    public void OnClick(View v)
    {
      if (v.Id == Resource.Id.CellRoom_ShowActionsButton)
      {
        // Both branches do nothing when the view model or the command is missing.
        ViewModel?.ComandShowRoomActions?.ExecuteIfAble();
        return;
      }
      else if (v.Id == Resource.Id.CellRoom_StandbyButton)
      {
        ViewModel?.CommandToggleStandby?.ExecuteIfAble();
      }
    }
  }
  /// <summary>
  /// Row for one room inside a group; it listens only to its standby button.
  /// </summary>
  internal class GroupedRoomViewHolder : bravarex.ViewUtil.PeldevioRecyclerViewViewHolder<IRoomInfoViewModel>
    , View.IOnClickListener
  {
    public GroupedRoomViewHolder(View itemView) : base(itemView)
    {
      itemView.FindViewById(Resource.Id.Group_StandbyButton).SetOnClickListener(this);
    }


    protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
    {
      propertyChangeHandlers.Add("RoomName", UpdateRoomName);
      propertyChangeHandlers.Add("Standby", UpdateStandby);
      propertyChangeHandlers.Add("ShouldShowStandbyControl", UpdateStandbyButton);
      propertyChangeHandlers.Add("IsGroupMaster", UpdateMasterIcon);
    }


    public void OnClick(View v)
    {
      if (v.Id != Resource.Id.Group_StandbyButton)
        return;

      ViewModel.CommandToggleStandby.ExecuteIfAble();
    }


    private void UpdateRoomName()
    {
      // RoomName and IsGroupMaster are read through IGroupingInfoViewModel, so the item must
      // implement that interface as well.
      ItemView.FindViewById<TextView>(Resource.Id.Group_RoomName).Text = (ViewModel as IGroupingInfoViewModel).RoomName;
    }


    private void UpdateStandby()
    {
      var standbyButton = ItemView.FindViewById<ImageButton>(Resource.Id.Group_StandbyButton);
      // Here Standby is a bool; true means active and gets the white tint.
      bool active = (ViewModel as IRoomInfoViewModel).Standby;
      standbyButton.ImageTintList = ContextCompat.GetColorStateList(standbyButton.Context, active ? Resource.Color.white_color_hint_text : Resource.Color.standby_off_color);
    }


    private void UpdateStandbyButton()
    {
      // Invisible rather than Gone keeps the button's space, so the row does not shift when it is
      // hidden.
      ItemView.FindViewById(Resource.Id.Group_StandbyButton).Visibility = ViewModel.ShouldShowStandbyControl ? ViewStates.Visible : ViewStates.Invisible;
    }


    private void UpdateMasterIcon()
    {
      // We don't have a master in the first field, it's always the first listed
      // Therefore, master label is never visible in the first cell.
      var masterVisiblilty = (BindingAdapterPosition != 0 && (ViewModel as IGroupingInfoViewModel).IsGroupMaster) ? ViewStates.Visible : ViewStates.Invisible;
      ItemView.FindViewById(Resource.Id.Group_MasterIndicator).Visibility = masterVisiblilty;
    }
  }


  internal class GroupListAdapter : bravarex.ViewUtil.PeldevioRecyclerViewAdapter<IRoomInfoViewModel>
  {
    /// <summary>
    /// Position 0 gets the header type and every other position a plain cell; both use the same
    /// layout and holder.
    /// </summary>
    private const int kItemTypeMasterHeaderCell = 1;
    private const int kItemTypeCell = 2;


    public override int GetItemViewType(int position)
    {
      return position == 0 ? kItemTypeMasterHeaderCell : kItemTypeCell;
    }


    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
      View view = LayoutInflater.Inflate(Resource.Layout.item_roominfo, parent, false);
      if (viewType != kItemTypeMasterHeaderCell)
      {
        // Non-header rows narrow the width controller to 30 dp, converted to pixels for the
        // screen's density.
        int standbyButtonSize = (int)view.Context.ConvertDpToPx(30);
        view.FindViewById(Resource.Id.Group_RoomWidthController).LayoutParameters.Width = standbyButtonSize;
      }

      return new GroupedRoomViewHolder(view);
    }


    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
      var item = GetItemAt(position);
      var castedHolder = holder as GroupedRoomViewHolder;
      if (castedHolder != null)
      {
        castedHolder.ViewModel = item;
      }
    }

  }

}
