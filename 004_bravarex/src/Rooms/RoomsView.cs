/*
 * Builds the rooms screen: a horizontal strip of rooms, a header for multi-room houses, an
 * all-rooms standby button, toolbar refresh controls, and a content frame whose child follows the
 * house state. Each ViewModelState change calls MoveToState, and CreateFragmentFor picks the child
 * fragment for the new state. The room adapter is created in OnCreateView and disposed in
 * OnDestroyView. The toolbar button and spinner are created in SetupToolbar and removed in
 * TeardownToolbar. Property handlers null-check these widgets, since a change can arrive while
 * they don't exist, and all buttons share one OnClick.
 */
using System;
using System.Collections.Generic;

using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Runtime;

using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using CyreTro.Os.App;

using bravarex.Core.House.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;


namespace bravarex.Rooms
{
  internal class RoomsView
    : bravarex.ViewUtil.StateSwitchingFragment<EHouseViewModelState, IRoomsViewModel>
    , Android.Views.View.IOnClickListener
  {
    private Android.Views.View multiSystemHeader;
    private Button allRoomsStandbyButton;
    private RoomsListAdapter roomListAdapter;
    private ImageButton refreshButton;
    private Google.Android.Material.ProgressIndicator.CircularProgressIndicator refreshSpinner;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      View view = inflater.Inflate(Resource.Layout.view_rooms, container, false);

      // ContainerId names the frame that holds the per-state child fragment.
      ContainerId = Resource.Id.Rooms_ContentFrame;

      multiSystemHeader = view.FindViewById(Resource.Id.Rooms_MultiSystem);
      //the adapter should be null on every instance of this view. We need it to be torn down when we move away
      //from this view - particularly when we rotate device etc. That way it doesn't need to worry about refreshing itself
      //or, rather, making sure the fragment is present for refreshing.
      Do.DebugAssert(roomListAdapter == null, "RoomsListAdapter was not null");
      roomListAdapter = new RoomsListAdapter();
      // Horizontal mode makes the adapter size its cells from the screen width once SetAdapter
      // below attaches it.
      roomListAdapter.SizingMode = RoomsListAdapter.SizeMode.HoritzonalRecyclerView;
      RecyclerView roomsList = view.FindViewById<RecyclerView>(Resource.Id.Rooms_RecentRooms);
      roomsList.SetAdapter(roomListAdapter);
      roomsList.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Horizontal, false));
      Button viewAllRoomsButton = view.FindViewById<Button>(Resource.Id.Rooms_ViewAllRoomsButton);
      viewAllRoomsButton.SetOnClickListener(this);
      allRoomsStandbyButton = view.FindViewById<Button>(Resource.Id.Rooms_AllRoomsStandbyButton);
      allRoomsStandbyButton.SetOnClickListener(this);

      NestedScrollView scrollView = view.FindViewById<NestedScrollView>(Resource.Id.Rooms_ScrollContent);
      scrollView.ConfigureNowPlayingBarPadding();

      return view;
    }


    public override void OnDestroyView()
    {
        base.OnDestroyView();
        multiSystemHeader = null;
        // Nulling keeps the assertion in OnCreateView true on the next creation, and makes
        // UpdateAdapter skip while no view exists.
        roomListAdapter?.Dispose();
        roomListAdapter = null;
    }


    protected override AndroidX.Fragment.App.Fragment CreateFragmentFor(EHouseViewModelState state)
    {
      switch (state)
      {
        case EHouseViewModelState.WaitingForRoom: return new RoomsWaitingForRoomView();
        case EHouseViewModelState.NoRoomsFound: return new RoomsNotFoundView();
        // Both no-room states share one fragment, which picks its header text from the state
        // itself.
        case EHouseViewModelState.SystemNotFound: return new RoomsNotFoundView();
        case EHouseViewModelState.CurrentRoomAvailable: return new RoomsSelectedRoomView();
        // Any other state shows a plain ColouredFragment.
        default: return new ColouredFragment();
      }
    }


    protected override void SetupToolbar(LinearLayout lhs, LinearLayout rhs)
    {
      refreshButton = Context.CreateIconToolbarButton(Resource.Drawable.refresh_button);
      refreshButton.SetOnClickListener(this);

      rhs.AddView(refreshButton);

      refreshSpinner = new Google.Android.Material.ProgressIndicator.CircularProgressIndicator(Context);
      refreshSpinner.Indeterminate = true;

      //horizontal space is excessive on the spinner, let's eliminate that to match other icons
      int horizontalPadding = (int)Context.ConvertDpToPx(20);
      // Padding is converted from dp so it looks the same across screen densities.
      int verticalPadding = (int)Context.ConvertDpToPx(5);
      refreshSpinner.SetPadding(horizontalPadding, verticalPadding, horizontalPadding, verticalPadding);

      rhs.AddView(refreshSpinner);

      // Called here so the button and spinner start in the right state; after that, IsRefreshing
      // changes drive it.
      UpdateRefreshButton();
    }


    protected override void TeardownToolbar(LinearLayout lhs, LinearLayout rhs)
    {
      // Each widget is removed, disposed and nulled, so refresh updates skip it until SetupToolbar
      // runs again.
      if (refreshButton != null)
      {
        rhs.RemoveView(refreshButton);
        refreshButton.Dispose();
        refreshButton = null;
      }

      if (refreshSpinner != null)
      {
        rhs.RemoveView(refreshSpinner);
        refreshSpinner.Dispose();
        refreshSpinner = null;
      }
    }


    protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
    {
      propertyChangeHandlers.Add("ViewModelState", UpdateState);
      propertyChangeHandlers.Add("RoomList", UpdateAdapter);
      propertyChangeHandlers.Add("SingleRoomHouse", UpdateMultiSystem);
      propertyChangeHandlers.Add("IsRefreshing", UpdateRefreshButton);
      propertyChangeHandlers.Add("AllRoomsStandbySliderText", UpdateAllRoomsStandby);
    }


    // Only the page of all rooms puts them all into standby.
    private void UpdateAllRoomsStandby()
    {
      if (allRoomsStandbyButton != null)
      {
        // Visibility depends on the view model's runtime type; for any other view model the text
        // is null.
        allRoomsStandbyButton.Visibility = ViewModel is IAllRoomsViewModel ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
        allRoomsStandbyButton.Text = (ViewModel as IAllRoomsViewModel)?.AllRoomsStandbySliderText;
      }
    }


    private void UpdateState()
    {
        MoveToState(ViewModel.ViewModelState);
    }


    private void UpdateMultiSystem()
    {
      if (multiSystemHeader != null)
      {
        multiSystemHeader.Visibility = ViewModel.SingleRoomHouse ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
      }
    }


    private void UpdateAdapter()
    {
      if (roomListAdapter != null)
      {
        roomListAdapter.Collection = ViewModel.RoomList;
        // Room taps are routed to HouseSetCurrentRoom through the adapter's item-click command.
        roomListAdapter.OnItemClickCommand = ViewModel.HouseSetCurrentRoom;
      }
    }


    private void UpdateRefreshButton()
    {
        if (refreshButton != null)
        {
            // While refreshing, the button is hidden and disabled and the spinner shown; otherwise
            // the reverse, so only one shows at a time.
            refreshButton.Visibility = ViewModel.IsRefreshing ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
            refreshButton.Enabled = !ViewModel.IsRefreshing;
        }

        if (refreshSpinner != null)
        {
        refreshSpinner.Visibility = ViewModel.IsRefreshing ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
        }
    }


    protected override string PageTitle => ViewModel.PageTitle;


    public void OnClick(View v)
    {
      switch (v.Id)
      {
        case Resource.Id.Rooms_ViewAllRoomsButton:
          {
            ViewModel.CommandViewAllRooms.ExecuteIfAble();
            break;
          }
        // The null-conditional below skips the command when the view model is not an
        // IAllRoomsViewModel.
        case Resource.Id.Rooms_AllRoomsStandbyButton:
          {
            (ViewModel as IAllRoomsViewModel)?.CommandAllRoomsStandby.ExecuteIfAble();
            break;
          }
        default:
            {
                // The refresh button is matched by reference in the default branch, not by a
                // layout id case.
                if (v == refreshButton)
                {
                    ViewModel.CommandRefreshDevices.ExecuteIfAble();
                }
                break;
            }

      }
    }
  }
}
