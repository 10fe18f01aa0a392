/*
 * Two subnet pickers share the base list logic and differ only in which settings field marks the
 * selected subnet and which action a selection dispatches. Each caches its subnet state in
 * OnUpdateViewModel. The base class then calls IsSelected for every listed subnet, so that cache
 * must be set first.
 */
using MvvmCross.Commands;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Store;

namespace bravarex.Core.Settings.Application.ViewModels
{
    public class PreferredSubnetViewModel : SubnetViewModel
    {
        private SubnetState preferred;

        public PreferredSubnetViewModel()
        {
            PageTitle = textProvider.Text("Settings.Application.PreferredNetwork.Title", "Preferred Network");
        }
        protected override void OnUpdateViewModel(SettingsState state)
        {
            // Must run before IsSelected. The base UpdateViewModel calls this override first for
            // that reason.
            preferred = state.PreferredSubnet;
        }
        protected override void OnSelect(Subnet subnet)
        {
            // Only the numeric subnet value is dispatched. The base command then navigates back.
            Dispatch(new SelectPreferredSubnet(subnet.Value));
        }
        protected override bool IsSelected(SubnetState state)
        {
            // Compares by Value only. A listed subnet that matches the preferred value is marked
            // selected.
            return preferred.Value == state.Value;
        }
    }

    public class CurrentSubnetViewModel : SubnetViewModel
    {
        private SubnetState current;

        public CurrentSubnetViewModel()
        {
            PageTitle = textProvider.Text("Settings.Application.CurrentNetwork", "Current Network");
        }
        protected override void OnUpdateViewModel(SettingsState state)
        {
            current = state.CurrentSubnet;
        }
        protected override void OnSelect(Subnet subnet)
        {
            Dispatch(new SelectCurrentSubnet(subnet.Value));
        }
        protected override bool IsSelected(SubnetState state)
        {
            return current.Value == state.Value;
        }
    }
}
