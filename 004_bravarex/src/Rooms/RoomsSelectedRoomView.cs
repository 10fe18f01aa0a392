/*
 * Drives the selected-room page from the rooms view model and from two nested view models it
 * exposes, the source list and the pins. Property handlers of the main view model refill the three
 * lists and the headers. Follow subscribes to the nested models so that their own state changes
 * also reach the page. OnViewModelSet attaches to the current nested models and OnDestroy detaches
 * them, and each update ends in a shared helper that hides a message label when it has no text.
 * The adapters outlive the view, but the labels and buttons belong to the latest inflated view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Device.ViewModels.Pins;
using bravarex.Core.Device.ViewModels.Sources;
using bravarex.Core.House.ViewModels;
using bravarex.Device;
using bravarex.Extensions;

namespace bravarex.Rooms
{
    /// <summary>
    /// Page shown when a room is selected: the rooms grouped with it, its sources (a tap plays one,
    /// a long press pins one) and pins (a tap plays one), each with the text of its state, and the
    /// button to all pins.
    /// </summary>
    internal class RoomsSelectedRoomView : bravarex.ViewUtil.BaseFragment<IRoomsViewModel>, View.IOnClickListener
    {
        /// <summary>
        /// Labels and buttons of the current view, null until OnCreateView fills them.
        /// </summary>
        private TextView sourcesHeader;
        private TextView sourcesMessage;
        private View configureSourcesButton;
        private TextView pinsHeader;
        private TextView pinsMessage;
        private View reportIssueButton;
        private GroupListAdapter groupAdapter;
        private SourcesListAdapter sourcesAdapter;
        private PinsListAdapter pinsAdapter;
        // The source list and the pins are view models of their own; their changes are followed here.
        private ISourceListViewModel sourceList;
        /// <summary>
        /// Held so that Follow can remove its handler from the same instance it was added to.
        /// </summary>
        private IPinsViewModel pins;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_rooms_selected_room, container, false);
            sourcesHeader = view.FindViewById<TextView>(Resource.Id.RoomsSelected_SourcesHeader);
            sourcesMessage = view.FindViewById<TextView>(Resource.Id.RoomsSelected_SourcesMessage);
            configureSourcesButton = view.FindViewById(Resource.Id.RoomsSelected_ConfigureSourcesButton);
            pinsHeader = view.FindViewById<TextView>(Resource.Id.RoomsSelected_PinsHeader);
            pinsMessage = view.FindViewById<TextView>(Resource.Id.RoomsSelected_PinsMessage);
            reportIssueButton = view.FindViewById(Resource.Id.RoomsSelected_ReportIssueButton);

            // The adapters are kept across view recreation, like the lists of the other pages.
            groupAdapter ??= new GroupListAdapter();
            sourcesAdapter ??= new SourcesListAdapter();
            pinsAdapter ??= new PinsListAdapter();
            // Each list gets a vertical, non-reversed linear layout, and the kept adapter
            // instances are attached to the newly inflated RecyclerViews.
            SetUpList(view.FindViewById<RecyclerView>(Resource.Id.RoomsSelected_GroupedRooms), groupAdapter);
            SetUpList(view.FindViewById<RecyclerView>(Resource.Id.RoomsSelected_Sources), sourcesAdapter);
            SetUpList(view.FindViewById<RecyclerView>(Resource.Id.RoomsSelected_Pins), pinsAdapter);
            // The three buttons share this fragment as their click listener; OnClick tells them
            // apart by view id.
            view.FindViewById(Resource.Id.RoomsSelected_AllPinsButton).SetOnClickListener(this);
            configureSourcesButton.SetOnClickListener(this);
            reportIssueButton.SetOnClickListener(this);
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
            // A new source list or pins model rebinds its adapter here, using the model read at
            // the time of the call.
            propertyChangeHandlers.Add(nameof(IRoomsViewModel.SourceListViewModel), UpdateSources);
            propertyChangeHandlers.Add(nameof(IRoomsViewModel.PinsViewModel), UpdatePins);
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // Both nested models are read once here; a null one leaves nothing subscribed for that
            // part.
            Follow(ViewModel?.SourceListViewModel, ViewModel?.PinsViewModel);
        }

        public override void OnDestroy()
        {
            // Detaching here keeps the nested view models from calling back into a fragment that
            // is gone.
            Follow(null, null);
            base.OnDestroy();
        }

        private void Follow(ISourceListViewModel incomingSources, IPinsViewModel incomingPins)
        {
            // Old handlers come off before new ones go on. Calling Follow again with the same
            // models therefore leaves exactly one subscription each, not two.
            if (sourceList != null)
            {
                sourceList.PropertyChanged -= OnPartPropertyChanged;
            }

            if (pins != null)
            {
                pins.PropertyChanged -= OnPartPropertyChanged;
            }

            sourceList = incomingSources;
            pins = incomingPins;

            if (sourceList != null)
            {
                sourceList.PropertyChanged += OnPartPropertyChanged;
            }

            if (pins != null)
            {
                pins.PropertyChanged += OnPartPropertyChanged;
            }
        }

        // The source list empties its sources with a change of its state alone, so both are followed.
        private void OnPartPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events can arrive while the fragment has no view, for example after its view is
            // destroyed. The updates below read labels and the Context, so such events are
            // dropped.
            if (View == null || ViewModel == null)
            {
                return;
            }

            if (sender is ISourceListViewModel && (e.PropertyName == nameof(ISourceListViewModel.Sources) || e.PropertyName == nameof(ISourceListViewModel.ViewModelState)))
            {
                UpdateSources();
            }
            else if (sender is IPinsViewModel && e.PropertyName == nameof(IPinsViewModel.ViewModelState))
            {
                // Only the pins' state is followed here; their list is refilled through
                // UpdatePins.
                UpdatePinsState();
            }
        }

        private void UpdateSourcesHeader()
        {
            if (sourcesHeader != null)
            {
                sourcesHeader.Text = ViewModel.SourcesHeaderText;
                // With no sources the header is hidden, whatever its text.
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
                // The state is read once so that the message and the configure button agree. The
                // play command is set together with the collection, so clicks on the new rows run
                // the current source list's command.
                var state = ViewModel.SourceListViewModel.ViewModelState;
                sourcesAdapter.OnItemClickCommand = ViewModel.SourceListViewModel.CommandPlaySource;
                sourcesAdapter.Collection = ViewModel.SourceListViewModel.Sources;
                // A room whose sources are all hidden offers their configuration.
                Show(sourcesMessage, state switch
                {
                    ESourceListViewModelState.NoExternal => Context.GetString(Resource.String.rooms_sources_none),
                    ESourceListViewModelState.AllInvisible => Context.GetString(Resource.String.rooms_sources_hidden),
                    _ => null,
                });
                // Only AllInvisible shows the configure button. NoExternal shows its text without
                // the button, and every other state hides both, since Show hides the label for
                // null text.
                configureSourcesButton.Visibility = state == ESourceListViewModelState.AllInvisible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private void UpdatePins()
        {
            if (pinsAdapter != null)
            {
                pinsAdapter.OnItemClickCommand = ViewModel.PinsViewModel.CommandPlayPin;
                pinsAdapter.Collection = ViewModel.PinsViewModel.PinCollection;
                // A new pins model may arrive in any state without raising a state change, so its
                // message is also set here.
                UpdatePinsState();
            }
        }

        private void UpdatePinsState()
        {
            if (pinsMessage != null)
            {
                var state = ViewModel.PinsViewModel.ViewModelState;
                // A room whose pins can't be read offers to report it.
                Show(pinsMessage, PinsStateText(Context, state));
                // Only the Error state shows the report button; Waiting, Unsupported and Empty
                // show text only.
                reportIssueButton.Visibility = state == EPinsViewModelState.Error ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        // The text of the pins' state, shown on each page that lists them; none while pins are shown.
        internal static string PinsStateText(Android.Content.Context context, EPinsViewModelState state) => state switch
        {
            EPinsViewModelState.Waiting => context.GetString(Resource.String.progress_connecting_to_speaker),
            EPinsViewModelState.Unsupported => context.GetString(Resource.String.rooms_pins_unsupported),
            EPinsViewModelState.Empty => context.GetString(Resource.String.rooms_pins_none),
            EPinsViewModelState.Error => context.GetString(Resource.String.connect_to_speaker_error),
            _ => null,
        };

        // A label with no text is hidden.
        internal static void Show(TextView label, string text)
        {
            // Null and empty text both give Gone, so the states that the switches above map to
            // null take no space in the layout.
            label.Text = text;
            label.Visibility = string.IsNullOrEmpty(text) ? ViewStates.Gone : ViewStates.Visible;
        }

        public void OnClick(View v)
        {
            // Ids not matched here are ignored, and each command runs only if it can execute.
            if (v.Id == Resource.Id.RoomsSelected_AllPinsButton)
            {
                ViewModel?.CommandViewAllPins.ExecuteIfAble();
            }
            else if (v.Id == Resource.Id.RoomsSelected_ConfigureSourcesButton)
            {
                // The configure and report commands belong to the nested models, which are read at
                // click time.
                ViewModel?.SourceListViewModel.CommandConfigureSources.ExecuteIfAble();
            }
            else if (v.Id == Resource.Id.RoomsSelected_ReportIssueButton)
            {
                ViewModel?.PinsViewModel.CommandReportIssue.ExecuteIfAble();
            }
        }
    }
}
