using System;
using System.Collections.Generic;
using Android.Views;
using bravarex.Core.Common.ViewModels.PinsSelection;
using bravarex.Core.Pins;
using bravarex.Extensions;
using bravarex.ViewUtil;
using MvvmCross.Commands;

namespace bravarex.Device
{
    /// <summary>
    /// Picks the pin slot to pin an item or preset into, shown in a dialog: one row per slot of the
    /// current room; a tap pins into that slot.
    /// </summary>
    internal class PinsSelectionView : BaseFragment<IPinsSelectionViewModel>, IDialogDisplayedContent
    {
        private PinsListAdapter adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            adapter ??= new PinsListAdapter();
            // The select command takes the slot's index, not the pin; an item the room can't pin is not pinned.
            adapter.OnItemClickCommand = new MvxCommand<IPin>(pin =>
            {
                if (ViewModel?.CanPinToDevice == true)
                {
                    ViewModel.CommandPinSelect.ExecuteIfAble(pin.Index);
                }
            });
            return Context.CreateVerticalList(adapter);
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(IPinsSelectionViewModel.PinCollection), UpdateAdapter);
        }

        private void UpdateAdapter()
        {
            if (adapter != null)
            {
                adapter.Collection = ViewModel.PinCollection;
            }
        }

        public string DialogTitle => ViewModel?.PageTitle;

        public Action OnClose => () => ViewModel?.CommandCloseOpenActions?.ExecuteIfAble();
    }
}
