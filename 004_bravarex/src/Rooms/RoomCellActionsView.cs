/*
 * Shows a room's actions as a vertical list inside a dialog. When the view model is set, the
 * fragment gives the adapter the RoomActions collection and the command that runs a tapped action.
 * It also registers itself as the view model's ManageSystemsOpenerDelegate, so the view model can
 * ask it to open a link.
 */
using System;
using System.Collections.Generic;

using Android.Views;
using Android.OS;
using AndroidX.RecyclerView.Widget;

using bravarex.Core.House.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.Extensions;
using MvvmCross.ViewModels;

namespace bravarex.Rooms
{

    internal class RoomCellActionsView
      : bravarex.ViewUtil.BaseFragment<IRoomActionsViewModel>
      , bravarex.ViewUtil.IDialogDisplayedContent
      , IManageSystemsOpenerDelegate
    {

        private RoomCellActionsAdapter adapter;


        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
          RecyclerView recycler = Context.CreateRecyclerViewSupportingStateRestoration();

          if (adapter == null)
          {
            adapter = new RoomCellActionsAdapter();
          }

          recycler.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
          recycler.SetAdapter(adapter);

          return recycler;
        }


        protected override void RegisterPropertyChangeHandlers(IDictionary<string, System.Action> propertyChangeHandlers)
        {
        }


        /// <summary>
        /// Wires the adapter only if OnCreateView has already created it; otherwise only the
        /// delegate is registered.
        /// </summary>
        protected override void OnViewModelSet()
        {
          base.OnViewModelSet();

          if (ViewModel != null)
          {
            if (adapter != null)
            {
              adapter.Collection = ViewModel.RoomActions;
              adapter.OnItemClickCommand = ViewModel.CommandExecuteRoomAction;

            }

            // From here the view model holds a reference to this fragment and sends
            // OpenManageSystems calls to it.
            ViewModel.ManageSystemsOpenerDelegate = this;

          }

        }


        public void OpenManageSystems(string urlToOpen)
        {
          Context.LaunchIntentWithUri(urlToOpen);
        }


        public string DialogTitle
        {
          get
          {
            // The title comes from a fixed string resource, not from the view model.
            return Context.GetString(bravarex.Resource.String.room_actions_view_title);
          }
        }


        public Action OnClose => () => ViewModel?.CommandCloseRoomActions?.ExecuteIfAble();
    }
}
