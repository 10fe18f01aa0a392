/*
 * Shows the devices the view model reports as being in fallback, plus a please-wait label while
 * any device is updating and a label when none are found. OnCreateView inflates the layout and
 * attaches the adapter. Handlers registered under view-model property names push the collection
 * into the adapter and recompute which labels are visible.
 */
using System;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.House.ViewModels;
using bravarex.ViewUtil;
using MvvmCross;

namespace bravarex.House
{
    internal class RecoverSystemsView : BaseFragment<IDeviceRecoveryViewModel>
    {
        private View pleaseWaitLabel;
        private RecyclerView systemList;
        private View noSystemsFoundLabel;
        private RecoverSystemAdapter adapter;

        public override View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_recover_system_list, container, false);
            this.pleaseWaitLabel = view.FindViewById(Resource.Id.recover_system_please_wait);
            this.noSystemsFoundLabel = view.FindViewById(Resource.Id.recover_no_systems_found);
            this.systemList = view.FindViewById<RecyclerView>(Resource.Id.recover_systems_list);
            // The adapter is built only once per fragment and reattached to each newly inflated
            // RecyclerView, so it survives view re-creation.
            if(this.adapter == null)
            {
                this.adapter = new RecoverSystemAdapter();
            }
            this.systemList.SetLayoutManager(new LinearLayoutManager(this.Context, LinearLayoutManager.Vertical, false));
            this.systemList.SetAdapter(this.adapter);
            return view;
        }

        protected override string PageTitle => ViewModel?.PageTitle;

        protected override void RegisterPropertyChangeHandlers(global::System.Collections.Generic.IDictionary<string, Action> propertyChangeHandlers)
        {
            // Handlers are keyed by nameof of the view-model property, so renaming that property
            // keeps the key in step.
            propertyChangeHandlers.Add($"{nameof(IDeviceRecoveryViewModel.DevicesInFallbackObservableCollection)}", UpdateSystemList);
            propertyChangeHandlers.Add($"{nameof(IDeviceRecoveryViewModel.AnyDeviceUpdating)}", UpdatePleaseWaitLabel);
        }

        private void UpdatePleaseWaitLabel()
        {
            if(this.pleaseWaitLabel != null)
            {
                this.pleaseWaitLabel.Visibility = ViewModel.AnyDeviceUpdating ? ViewStates.Visible : ViewStates.Gone;
            }
            // The no-systems label depends on the collection count, so both handlers refresh it.
            this.UpdateNoSystemsFound();
        }

        private void UpdateSystemList()
        {
            this.UpdateNoSystemsFound();
            if(this.adapter != null)
            {
                this.adapter.Collection = ViewModel.DevicesInFallbackObservableCollection;
            }
        }

        private void UpdateNoSystemsFound()
        {
            // Example: an empty fallback collection shows the no-systems label, and a collection
            // with one device hides it.
            if(this.noSystemsFoundLabel != null)
            {
                this.noSystemsFoundLabel.Visibility = ViewModel.DevicesInFallbackObservableCollection.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            }
        }
    }
}
