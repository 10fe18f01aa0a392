/*
 * Lists the devices that can be updated, with an update-all button, an all-up-to-date label and a
 * footnote for legacy devices. Property handlers keyed by view-model property name feed the device
 * list and the per-device update command into the adapter. They also recompute label visibility,
 * the button's text and enabled state, and the bottom padding. The class also serves as dialog
 * content through a title and a close action.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Configuration.DeviceUpdates.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.House
{
    internal class UpdateSystemsView : BaseFragment<IDeviceUpdateViewModel>, View.IOnClickListener, IDialogDisplayedContent
    {
        private View allUpToDateLabel;
        private View legacyUpdateLabel;
        private Button updateAllButton;
        private RecyclerView updateList;
        private UpdateSystemAdapter adapter;

        public override View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_update_systems, container, false);

            this.legacyUpdateLabel = view.FindViewById(Resource.Id.update_legacy_add_device_label);
            this.allUpToDateLabel = view.FindViewById(Resource.Id.update_all_up_to_date);
            this.updateList = view.FindViewById<RecyclerView>(Resource.Id.update_systems_list);
            // The adapter is kept across view re-creation and reattached to each newly inflated
            // list.
            if(this.adapter == null)
            {
                this.adapter = new UpdateSystemAdapter();
            }
            this.updateList.SetAdapter(this.adapter);
            this.updateList.SetLayoutManager(new LinearLayoutManager(this.Context, LinearLayoutManager.Vertical, false));
            this.updateAllButton = view.FindViewById<Button>(Resource.Id.update_update_all_button);
            this.updateAllButton.SetOnClickListener(this);

            return view;
        }

        public void OnClick(View? v)
        {
            // Only the update-all button registers this listener, and a tap runs CommandUpdateAll
            // when it can execute.
            if(v!.Id == Resource.Id.update_update_all_button)
            {
                this.ViewModel.CommandUpdateAll.ExecuteIfAble();
            }
        }

        protected override void RegisterPropertyChangeHandlers(global::System.Collections.Generic.IDictionary<string, Action> propertyChangeHandlers)
        {
            // SourceHandler comes from the base view-model interface, and here it controls only
            // the bottom padding.
            propertyChangeHandlers.Add(nameof(IBravarexViewModel.SourceHandler), UpdateBottomPadding);
            propertyChangeHandlers.Add($"{nameof(IDeviceUpdateViewModel.ShouldShowKonfigFootnote)}", UpdateLegacyMessage);
            propertyChangeHandlers.Add($"{nameof(IDeviceUpdateViewModel.DeviceList)}", UpdateAdapter);
            propertyChangeHandlers.Add($"{nameof(IDeviceUpdateViewModel.HasDevicesToShow)}", UpdateAllUpdatedState);
            propertyChangeHandlers.Add($"{nameof(IDeviceUpdateViewModel.CommandUpdateAllText)}", UpdateUpdatingButton);
        }

        private void UpdateLegacyMessage()
        {
            if(this.legacyUpdateLabel != null)
            {
                this.legacyUpdateLabel.Visibility = this.ViewModel.ShouldShowKonfigFootnote ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private void UpdateAdapter()
        {
            if(this.adapter != null)
            {
                this.adapter.Collection = this.ViewModel.DeviceList;
                // The adapter receives CommandUpdateDevice as its item click command together with
                // the device list.
                this.adapter.OnItemClickCommand = this.ViewModel.CommandUpdateDevice;
            }
        }

        private void UpdateAllUpdatedState()
        {
            if(this.allUpToDateLabel != null)
            {
                // The up-to-date label shows only when there are no devices to show.
                this.allUpToDateLabel.Visibility = this.ViewModel.HasDevicesToShow ? ViewStates.Gone : ViewStates.Visible;
            }
            // The button is refreshed here too, because its enabled state is re-read from
            // CommandUpdateAll.CanExecute rather than tracked through a property of its own.
            this.UpdateUpdatingButton();
        }

        private void UpdateUpdatingButton()
        {
            if(this.updateAllButton != null)
            {
                this.updateAllButton.Text = this.ViewModel.CommandUpdateAllText;
                // Enabled reflects CanExecute only at the moment one of these handlers runs, not
                // continuously between property changes.
                this.updateAllButton.Enabled = this.ViewModel.CommandUpdateAll.CanExecute();
            }
        }

        private void UpdateBottomPadding()
        {
            if (View != null)
            {
                var sourceHandler = this.ViewModel?.SourceHandler ?? string.Empty;
                // Example: a SourceHandler of More adds recyclerview_bottom_padding below the
                // content, while null or any other value gives 0.
                int bottomPadding = sourceHandler == "More"
                    ? (int)Resources!.GetDimension(Resource.Dimension.recyclerview_bottom_padding)
                    : 0;
                // The left, top and right padding are kept, and only the bottom value is replaced.
                View!.SetPadding(View.PaddingLeft, View.PaddingTop, View.PaddingRight, bottomPadding);
            }
        }

        protected override string PageTitle
        {
            get
            {
                return Context.Resources.GetString(Resource.String.update_systems);
            }
        }

        // IDialogDisplayedContent
        public string DialogTitle
        {
            get
            {
                return this.PageTitle;
            }
        }

        public Action OnClose
        {
            get
            {
                // The close action reads ViewModel only when invoked, so it does nothing if the
                // view model or its command is null.
                return () => this.ViewModel?.CommandCloseOpenActions?.ExecuteIfAble();
            }
        }
    }
}
