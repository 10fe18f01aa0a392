using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Device.ViewModels.Sources;
using bravarex.Core.House.ViewModels;
using bravarex.Device;
using bravarex.Extensions;

namespace bravarex.Rooms
{
    /// <summary>
    /// Page shown when a room is selected: the rooms grouped with it, its sources (a tap plays one)
    /// and pins (a tap plays one), and the button to all pins.
    /// </summary>
    internal class RoomsSelectedRoomView : bravarex.ViewUtil.BaseFragment<IRoomsViewModel>, View.IOnClickListener
    {
        private TextView sourcesHeader;
        private TextView pinsHeader;
        private GroupListAdapter groupAdapter;
        private SourcesListAdapter sourcesAdapter;
        private PinsListAdapter pinsAdapter;
        // The source list is a view model of its own; its Sources changes are followed here.
        private ISourceListViewModel sourceList;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_rooms_selected_room, container, false);
            sourcesHeader = view.FindViewById<TextView>(Resource.Id.RoomsSelected_SourcesHeader);
            pinsHeader = view.FindViewById<TextView>(Resource.Id.RoomsSelected_PinsHeader);

            // The adapters are kept across view recreation, like the lists of the other pages.
            groupAdapter ??= new GroupListAdapter();
            sourcesAdapter ??= new SourcesListAdapter();
            pinsAdapter ??= new PinsListAdapter();
            SetUpList(view.FindViewById<RecyclerView>(Resource.Id.RoomsSelected_GroupedRooms), groupAdapter);
            SetUpList(view.FindViewById<RecyclerView>(Resource.Id.RoomsSelected_Sources), sourcesAdapter);
            SetUpList(view.FindViewById<RecyclerView>(Resource.Id.RoomsSelected_Pins), pinsAdapter);
            view.FindViewById(Resource.Id.RoomsSelected_AllPinsButton).SetOnClickListener(this);
            return view;
        }

        private void SetUpList(RecyclerView list, RecyclerView.Adapter adapter)
        {
            list.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            list.SetAdapter(adapter);
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(IRoomsViewModel.SourcesHeaderText), UpdateSourcesHeader);
            propertyChangeHandlers.Add(nameof(IRoomsViewModel.HasSources), UpdateSourcesHeader);
            propertyChangeHandlers.Add(nameof(IRoomsViewModel.PinsHeaderText), UpdatePinsHeader);
            propertyChangeHandlers.Add(nameof(IRoomsViewModel.GroupedRooms), UpdateGroupedRooms);
            propertyChangeHandlers.Add(nameof(IRoomsViewModel.SourceListViewModel), UpdateSources);
            propertyChangeHandlers.Add(nameof(IRoomsViewModel.PinsViewModel), UpdatePins);
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            FollowSourceList(ViewModel?.SourceListViewModel);
        }

        public override void OnDestroy()
        {
            FollowSourceList(null);
            base.OnDestroy();
        }

        private void FollowSourceList(ISourceListViewModel incoming)
        {
            if (sourceList != null)
            {
                sourceList.PropertyChanged -= OnSourceListPropertyChanged;
            }

            sourceList = incoming;

            if (sourceList != null)
            {
                sourceList.PropertyChanged += OnSourceListPropertyChanged;
            }
        }

        private void OnSourceListPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ISourceListViewModel.Sources) && View != null && ViewModel != null)
            {
                UpdateSources();
            }
        }

        private void UpdateSourcesHeader()
        {
            if (sourcesHeader != null)
            {
                sourcesHeader.Text = ViewModel.SourcesHeaderText;
                sourcesHeader.Visibility = ViewModel.HasSources ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private void UpdatePinsHeader()
        {
            if (pinsHeader != null)
            {
                pinsHeader.Text = ViewModel.PinsHeaderText;
            }
        }

        private void UpdateGroupedRooms()
        {
            if (groupAdapter != null)
            {
                groupAdapter.Collection = ViewModel.GroupedRooms;
            }
        }

        private void UpdateSources()
        {
            if (sourcesAdapter != null)
            {
                sourcesAdapter.OnItemClickCommand = ViewModel.SourceListViewModel.CommandPlaySource;
                sourcesAdapter.Collection = ViewModel.SourceListViewModel.Sources;
            }
        }

        private void UpdatePins()
        {
            if (pinsAdapter != null)
            {
                pinsAdapter.OnItemClickCommand = ViewModel.PinsViewModel.CommandPlayPin;
                pinsAdapter.Collection = ViewModel.PinsViewModel.PinCollection;
            }
        }

        public void OnClick(View v)
        {
            if (v.Id == Resource.Id.RoomsSelected_AllPinsButton)
            {
                ViewModel?.CommandViewAllPins.ExecuteIfAble();
            }
        }
    }
}
