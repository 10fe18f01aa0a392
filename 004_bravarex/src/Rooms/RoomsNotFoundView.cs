/*
 * Two fragments shown on the rooms screen while no current room is available.
 * RoomsWaitingForRoomView shows a progress layout with a waiting message. RoomsNotFoundView shows
 * a header whose text depends on the house state, and two buttons that run view-model commands.
 */
using System;
using System.Collections.Generic;

using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Runtime;

using AndroidX.Fragment.App;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.House.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;


namespace bravarex.Rooms
{
  internal class RoomsWaitingForRoomView : bravarex.ViewUtil.BaseFragment<IRoomsViewModel>
  {

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      View view = inflater.Inflate(Resource.Layout.view_progress_spinner, container, false);

      {
        TextView textView = view.FindViewById<TextView>(Resource.Id.Rooms_InfoLabel);

        // If the spinner layout has no such label, the message is skipped.
        if (textView != null)
        {
            textView.Text = Resources.GetString(Resource.String.rooms_message_waiting);
        }
      }

      return view;
    }


    protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
    {
    }
  }


  internal class RoomsNotFoundView : bravarex.ViewUtil.BaseFragment<IRoomsViewModel>
    , View.IOnClickListener
  {
    private TextView headerLabel;
    private Button contactPeldevioButton;
    private Button networkSettingsButton;


    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      View view = inflater.Inflate(Resource.Layout.view_rooms_not_found, container, false);

      headerLabel = view.FindViewById<TextView>(Resource.Id.RoomsNotFound_HeaderText);
      contactPeldevioButton = view.FindViewById<Button>(Resource.Id.RoomsNotFound_ContactPeldevioButton);
      networkSettingsButton = view.FindViewById<Button>(Resource.Id.RoomsNotFound_NetworkSettingsButton);

      contactPeldevioButton.SetOnClickListener(this);
      networkSettingsButton.SetOnClickListener(this);

      return view;
    }


    protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
    {
      propertyChangeHandlers.Add("ViewModelState", UpdateHeaderLabel);
    }


    private void UpdateHeaderLabel()
    {
      if (headerLabel != null)
      {
        // NoRoomsFound picks the no-connection text; any other state gets the plain no-room text,
        // including SystemNotFound, which RoomsView also maps to this fragment.
        string newText = Resources.GetString(ViewModel.ViewModelState == EHouseViewModelState.NoRoomsFound ? Resource.String.rooms_noroom_noconnection_label :
          Resource.String.rooms_noroom_label);
        headerLabel.Text = newText;
      }
    }


    public void OnClick(View v)
    {
      // Taps are told apart by view id, and each button runs its own command on the view model.
      if (v.Id == Resource.Id.RoomsNotFound_ContactPeldevioButton)
      {
        ViewModel.CommandOpenTorneLio.ExecuteIfAble();
        return;
      }
      else if (v.Id == Resource.Id.RoomsNotFound_NetworkSettingsButton)
      {
        ViewModel.CommandOpenNetworkSettings.ExecuteIfAble();
      }
    }
  }
}
