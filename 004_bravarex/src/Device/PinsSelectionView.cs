using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Common.ViewModels.PinsSelection;
using bravarex.Core.Pins;
using bravarex.Extensions;
using bravarex.ViewUtil;
using MvvmCross.Commands;

namespace bravarex.Device
{
    /// <summary>
    /// Picks the pin slot to pin an item or preset into, shown in a dialog: the text of its state, the
    /// shuffle option for an item that can be shuffled and one row per slot of the current room; a tap
    /// pins into that slot, asking first when the slot holds a pin.
    /// </summary>
    internal class PinsSelectionView : BaseFragment<IPinsSelectionViewModel>, IDialogDisplayedContent, CompoundButton.IOnCheckedChangeListener
    {
        private PinsListAdapter adapter;
        private TextView message;
        private Switch shuffle;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_pins_selection, container, false);
            message = view.FindViewById<TextView>(Resource.Id.PinsSelection_Message);
            shuffle = view.FindViewById<Switch>(Resource.Id.PinsSelection_Shuffle);
            shuffle.SetOnCheckedChangeListener(this);
            adapter ??= new PinsListAdapter();
            adapter.OnItemClickCommand = new MvxCommand<IPin>(Select);
            var list = view.FindViewById<RecyclerView>(Resource.Id.PinsSelection_List);
            list.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            list.SetAdapter(adapter);
            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(IPinsSelectionViewModel.PinCollection), UpdateAdapter);
            propertyChangeHandlers.Add(nameof(IPinsSelectionViewModel.ViewModelState), UpdateState);
            propertyChangeHandlers.Add(nameof(IPinsSelectionViewModel.CanShuffle), UpdateShuffle);
            propertyChangeHandlers.Add(nameof(IPinsSelectionViewModel.ShufflePin), UpdateShuffle);
        }

        private void UpdateAdapter()
        {
            if (adapter != null)
            {
                adapter.Collection = ViewModel.PinCollection;
            }
        }

        private void UpdateState()
        {
            if (message != null)
            {
                message.Text = ViewModel.ViewModelState switch
                {
                    EPinsSelectionViewModelState.Loading => Context.GetString(Resource.String.message_loading),
                    EPinsSelectionViewModelState.Unavailable => Context.GetString(Resource.String.rooms_pins_unsupported),
                    EPinsSelectionViewModelState.Error => Context.GetString(Resource.String.connect_to_speaker_error),
                    _ => null,
                };
                message.Visibility = string.IsNullOrEmpty(message.Text) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        private void UpdateShuffle()
        {
            if (shuffle != null)
            {
                shuffle.Visibility = ViewModel.CanShuffle ? ViewStates.Visible : ViewStates.Gone;
                shuffle.Checked = ViewModel.ShufflePin;
            }
        }

        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            if (ViewModel != null)
            {
                ViewModel.ShufflePin = isChecked;
            }
        }

        // The select command takes the slot's index, not the pin; an item the room can't pin is not pinned, and a slot that
        // holds a pin is replaced once the user says so.
        private void Select(IPin pin)
        {
            if (ViewModel?.CanPinToDevice != true)
            {
                return;
            }

            if (!pin.IsAssigned)
            {
                ViewModel.CommandPinSelect.ExecuteIfAble(pin.Index);
                return;
            }

            new AlertDialog.Builder(Context)
                .SetTitle(ViewModel.GetReplaceDialogTitle())
                .SetMessage(ViewModel.GetReplaceDialogText(pin))
                .SetPositiveButton(ViewModel.GetReplaceDialogOptionText(), (_, __) => ViewModel.CommandPinSelect.ExecuteIfAble(pin.Index))
                .SetNegativeButton(ViewModel.GetCancelDialogOptionText(), (_, __) => { })
                .Create()
                .Show();
        }

        public string DialogTitle => ViewModel?.PageTitle;

        public Action OnClose => () => ViewModel?.CommandCloseOpenActions?.ExecuteIfAble();
    }
}
