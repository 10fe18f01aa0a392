/*
 * Shows the text of the pins' state above a list of the pins. The pins are the view model's
 * PinsViewModel, a view model of its own whose PropertyChanged the fragment follows directly, from
 * the time a view model is set until the fragment is destroyed. A change of PinsViewModel refills
 * the adapter and the state text; a change of the pins' ViewModelState refreshes only the text.
 * The toolbar's Edit button is made on setup, removed and disposed on teardown, and opens the pins
 * configuration when tapped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Views;
using bravarex.Core.Device.ViewModels.Pins;
using bravarex.Core.House.ViewModels;
using bravarex.Extensions;
using bravarex.Rooms;
using bravarex.ViewUtil;

namespace bravarex.Device
{
    /// <summary>
    /// All pins of the current room under the text of their state, as the room page shows it; a tap
    /// plays a pin, and the toolbar's Edit button opens the pins configuration.
    /// </summary>
    internal class AllPinsView : BaseFragment<IAllPinsViewModel>, View.IOnClickListener
    {
        private PinsListAdapter adapter;
        private Button editButton;
        private TextView message;
        // The pins are a view model of their own; their state's changes are followed here.
        private IPinsViewModel pins;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            adapter ??= new PinsListAdapter();
            // The text of the pins' state stands above their list.
            var view = (ViewGroup)inflater.Inflate(Resource.Layout.block_text, container, false);
            message = view.FindViewById<TextView>(Resource.Id.blurbText);
            view.AddView(Context.CreateVerticalList(adapter));
            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(IAllPinsViewModel.PinsViewModel), UpdateAdapter);
        }

        private void UpdateAdapter()
        {
            // Skipped until both the view and the pins exist.
            if (adapter != null && ViewModel.PinsViewModel != null)
            {
                adapter.OnItemClickCommand = ViewModel.PinsViewModel.CommandPlayPin;
                adapter.Collection = ViewModel.PinsViewModel.PinCollection;
                UpdateState();
            }
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // Follow drops the old pins' handler before adding the new one, so at most one
            // subscription exists.
            Follow(ViewModel?.PinsViewModel);
        }

        public override void OnDestroy()
        {
            // Unsubscribed in OnDestroy rather than OnDestroyView, so the subscription lasts
            // across view recreation; the handler checks View for the time in between.
            Follow(null);
            base.OnDestroy();
        }

        private void Follow(IPinsViewModel incoming)
        {
            if (pins != null)
            {
                pins.PropertyChanged -= OnPinsPropertyChanged;
            }

            pins = incoming;

            if (pins != null)
            {
                pins.PropertyChanged += OnPinsPropertyChanged;
            }
        }

        private void OnPinsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other properties of the pins are ignored; View is null whenever no view exists.
            if (e.PropertyName == nameof(IPinsViewModel.ViewModelState) && View != null && ViewModel?.PinsViewModel != null)
            {
                UpdateState();
            }
        }

        private void UpdateState()
        {
            if (message != null)
            {
                RoomsSelectedRoomView.Show(message, RoomsSelectedRoomView.PinsStateText(Context, ViewModel.PinsViewModel.ViewModelState));
            }
        }

        protected override string PageTitle => ViewModel?.PageTitle;

        protected override void SetupToolbar(LinearLayout lhs, LinearLayout rhs)
        {
            editButton = Context.CreateTextToolbarButton(Resource.String.common_toolbar_button_edit);
            editButton.SetOnClickListener(this);
            rhs.AddView(editButton);
        }

        protected override void TeardownToolbar(LinearLayout lhs, LinearLayout rhs)
        {
            if (editButton != null)
            {
                rhs.RemoveView(editButton);
                // Disposed and set to null, so a second teardown does nothing.
                editButton.Dispose();
                editButton = null;
            }
        }

        public void OnClick(View v)
        {
            // Only the Edit button has this listener; the check ignores any other view.
            if (v == editButton)
            {
                ViewModel?.OpenPinsConfiguration();
            }
        }
    }
}
