/*
 * Subnet choice page. Whenever the Subnets property changes, the list and the select command are
 * pushed into the SubnetPreferenceAdapter created by the base choice view.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Settings;
using bravarex.Core.Settings.Application.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.Settings.Application
{
    [Page(Label = "Subnet")]
    class SubnetPreferenceSelectionView : ApplicationChoiceMenuView<ISubnetViewModel, Subnet>
    {
        protected override ApplicationChoiceMenuAdapter<Subnet> CreateAdapter() => new SubnetPreferenceAdapter();

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(this.ViewModel.Subnets), this.UpdateAdapter);
        }

        private void UpdateAdapter()
        {
            // Skips while the base view has no adapter. One CommandSelect handles taps on every
            // subnet row.
            if (Adapter != null)
            {
                Adapter.Collection = this.ViewModel.Subnets;
                Adapter.OnItemClickCommand = this.ViewModel.CommandSelect;
            }
        }

        protected override string PageTitle => this.ViewModel?.PageTitle;
    }
}
