/*
 * Binds Subnet items into choice rows, showing the interface name, the subnet address and a marker
 * for the selected entry.
 */
using Android.Views;
using Android.Widget;
using bravarex.Core.Settings;
using bravarex.Core.Settings.Application.ViewModels;

namespace bravarex.Settings.Application
{
    class SubnetPreferenceAdapter : ApplicationChoiceMenuAdapter<Subnet>
    {
        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            var subnet = this.GetItemAt(position);
            var v = holder.ItemView;
            // A null item or a missing item view skips binding and leaves the row as it was.
            if (subnet == null || v == null)
            {
                return;
            }

            var networkName = v.FindViewById<TextView>(Resource.Id.settings_network_name);
            if (networkName != null)
            {
                networkName.Text = subnet.NetworkInterface;
            }

            var networkAddress = v.FindViewById<TextView>(Resource.Id.settings_network_address);
            if (networkAddress != null)
            {
                networkAddress.Text = subnet.SubnetAddress;
            }

            var selected = v.FindViewById(Resource.Id.settings_network_current);
            if (selected != null)
            {
                // Invisible rather than Gone keeps the marker's space, so names and addresses line
                // up whether or not the row is selected.
                selected.Visibility = subnet.Selected ? ViewStates.Visible : ViewStates.Invisible;
            }
        }
    }
}
