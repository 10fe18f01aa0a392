/*
 * Shows a grid of groupable rooms, each with a selection circle, inside a dialog that also has a
 * right-hand button. The fragment inflates the layout and creates the adapter once. Whenever
 * RoomList changes, it gives the adapter both the view model and that list. Each cell holder
 * redraws its name, product image and selection circle from its own room view model. A tap on a
 * cell reaches the adapter, which runs the toggle command on the fragment's view model and rebinds
 * that row. The configure button runs the configure command, and the dialog button toggles
 * select-all; the host re-reads that button's title and enabled state through RefreshDialogButton.
 */
using System;
using System.Collections.Generic;

using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX.RecyclerView.Widget;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.House.ViewModels;
using bravarex.Extensions;


namespace bravarex.Rooms
{
  /// <summary>
  /// Row holder for one groupable room: each entry in the handler map pairs a view-model property
  /// name with the method that redraws the matching widget.
  /// </summary>
  internal class GroupConfigurationCellHolder : bravarex.ViewUtil.PeldevioRecyclerViewViewHolder<IGroupableRoomViewModel>
  {

    public GroupConfigurationCellHolder(View itemView) : base(itemView)
    { }


    protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
    {
      propertyChangeHandlers.Add("Name", UpdateRoomName);
      propertyChangeHandlers.Add("ProductImageUri", UpdateSystemImage);
      propertyChangeHandlers.Add("IsSelected", UpdateSelectionState);
    }


    private void UpdateRoomName()
    {
      ItemView.FindViewById<TextView>(Resource.Id.RoomConfiguree_RoomName).Text = ViewModel.Name;
    }


    private void UpdateSystemImage()
    {
      // The same placeholder drawable is passed for both fallback slots of SetNewImagePath.
      ItemView.FindViewById<ImageView>(Resource.Id.RoomConfiguree_ProductImage).SetNewImagePath(ViewModel.ProductImageUri, false, Resource.Drawable.album_art_placeholder, Resource.Drawable.album_art_placeholder);
    }


    private void UpdateSelectionState()
    {
      // A selected room shows a filled circle, any other an outline.
      ItemView.FindViewById<ImageView>(Resource.Id.RoomConfiguree_SelectionIndicator).SetImageResource(ViewModel.IsSelected ? Resource.Drawable.circle_round : Resource.Drawable.circle_outline);
    }
  }



  internal class GroupConfigurationAdapter : bravarex.ViewUtil.PeldevioRecyclerViewAdapter<IGroupableRoomViewModel>
  {
    /// <summary>
    /// Set by the fragment in UpdateAdapter; until then it is null and OnItemClick ignores taps.
    /// </summary>
    public IGroupConfigurationViewModel ViewModel { get; set; }


    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
      View view = LayoutInflater.Inflate(Resource.Layout.item_roomconfiguration, parent, false);
      // The adapter itself, not the holder, is registered as the row's click listener.
      view.SetOnClickListener(this);
      return new GroupConfigurationCellHolder(view);
    }


    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
      var item = GetItemAt(position);
      // The as-cast leaves holders of any other type unbound rather than throwing.
      var castedHolder = holder as GroupConfigurationCellHolder;
      if (castedHolder != null)
      {
        castedHolder.ViewModel = item;
      }
    }


    protected override void OnItemClick(int position, View view, IGroupableRoomViewModel item)
    {
      if (ViewModel == null)
      {
        return;
      }

      ViewModel.CommandToggleRoomSelected.ExecuteIfAble(item);
      // Rebinds only this row so its circle is redrawn for the toggled IsSelected value.
      NotifyItemChanged(position);
    }
  }
  internal class GroupConfigurationView : bravarex.ViewUtil.BaseFragment<IGroupConfigurationViewModel>
    , View.IOnClickListener
    , bravarex.ViewUtil.IDialogDisplayedContent
    , bravarex.ViewUtil.IRequiresRHSDialogButton
  {

    private TextView headerLabel;
    private Button configureButton;
    private RecyclerView groupingList;
    private GroupConfigurationAdapter adapter;


    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      View view = inflater.Inflate(Resource.Layout.view_roomconfiguration, container, false);

      configureButton = view.FindViewById<Button>(Resource.Id.RoomConfiguration_ConfigureButton);
      groupingList = view.FindViewById<RecyclerView>(Resource.Id.RoomConfiguration_RecyclerView);
      headerLabel = view.FindViewById<TextView>(Resource.Id.RoomConfiguration_HeaderText);

      // The adapter survives view recreation, so a new view reuses the same adapter and its
      // collection.
      if (adapter == null)
      {
        adapter = new GroupConfigurationAdapter();
      }

      // The column count comes from an integer resource, so it can differ by screen configuration.
      groupingList.SetLayoutManager(new GridLayoutManager(Context, Resources.GetInteger(Resource.Integer.num_roomselection_columns)));
      groupingList.SetAdapter(adapter);
      configureButton.SetOnClickListener(this);

      return view;
    }


    protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
    {
      propertyChangeHandlers.Add("RoomList", UpdateAdapter);
      propertyChangeHandlers.Add("HeaderText", UpdateHeaderText);
      propertyChangeHandlers.Add("ConfigureButtonText", UpdateConfigureButton);
      propertyChangeHandlers.Add("SelectAllButtonText", UpdateSelectAllButton);
      propertyChangeHandlers.Add("SenderEnabled", UpdateSenderEnabled);
    }


    /// <summary>
    /// Only the configure button registers this fragment as its listener; any other id does
    /// nothing.
    /// </summary>
    public void OnClick(View v)
    {
      if (v.Id == Resource.Id.RoomConfiguration_ConfigureButton)
      {
        ViewModel.CommandConfigure.ExecuteIfAble();
      }
    }


    private void UpdateAdapter()
    {
      if (adapter != null)
      {
        // Handing over the view model lets row taps reach its toggle command.
        adapter.ViewModel = ViewModel;
        adapter.Collection = ViewModel.RoomList;
      }
    }


    private void UpdateHeaderText()
    {
      if (headerLabel != null)
      {
        headerLabel.Text = ViewModel.HeaderText;
      }
    }


    private void UpdateConfigureButton()
    {
      if (configureButton != null)
      {
        configureButton.Text = ViewModel.ConfigureButtonText;
      }
    }


    private void UpdateSenderEnabled()
    {
      // A room that can't send has no rooms to choose and nothing to apply.
      if (configureButton != null)
      {
        configureButton.Enabled = ViewModel.SenderEnabled;
        groupingList.Visibility = ViewModel.SenderEnabled ? ViewStates.Visible : ViewStates.Gone;
      }

      // Tells the host that the dialog button's enabled state may have changed.
      RefreshDialogButton?.Invoke();
    }


    private void UpdateSelectAllButton()
    {
      // RefreshDialogButton is assigned from outside; calling it lets the holder re-read
      // DialogButtonTitle and DialogButtonEnabled, and the null check skips it while nothing is
      // assigned.
      RefreshDialogButton?.Invoke();
    }


    public string DialogTitle => ViewModel?.PageTitle;


    /// <summary>
    /// Closing the dialog runs the dismiss command; the null checks make it a no-op without a view
    /// model or command.
    /// </summary>
    public Action OnClose => () => ViewModel?.CommandDismissModal?.ExecuteIfAble();


    public bool DialogButtonVisible => true;


    /// <summary>
    /// Comparing with true turns a missing view model into a disabled button.
    /// </summary>
    public bool DialogButtonEnabled => ViewModel?.SenderEnabled == true;


    public string DialogButtonTitle => ViewModel?.SelectAllButtonText;


    public Action OnDialogButtonPressed => () => ViewModel?.CommandToggleSelectAll?.ExecuteIfAble();


    public Action RefreshDialogButton { get; set; }
  }
}
