using System;
using System.Collections.Generic;
using Android.Views;
using bravarex.Core.House.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Device
{
    /// <summary>
    /// All pins of the current room; a tap plays a pin, and the toolbar's Edit button opens the
    /// pins configuration.
    /// </summary>
    internal class AllPinsView : BaseFragment<IAllPinsViewModel>, View.IOnClickListener
    {
        private PinsListAdapter adapter;
        private Button editButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            adapter ??= new PinsListAdapter();
            return Context.CreateVerticalList(adapter);
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(IAllPinsViewModel.PinsViewModel), UpdateAdapter);
        }

        private void UpdateAdapter()
        {
            if (adapter != null && ViewModel.PinsViewModel != null)
            {
                adapter.OnItemClickCommand = ViewModel.PinsViewModel.CommandPlayPin;
                adapter.Collection = ViewModel.PinsViewModel.PinCollection;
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
                editButton.Dispose();
                editButton = null;
            }
        }

        public void OnClick(View v)
        {
            if (v == editButton)
            {
                ViewModel?.OpenPinsConfiguration();
            }
        }
    }
}
