using System;
using System.Collections.Generic;
using Android.Views;
using bravarex.Core.Common.Volume;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Common
{
    /// <summary>
    /// Volume page, shown in a dialog: one row per volume controller of the current room's zone,
    /// each with its own up, down and mute buttons; a tap on a row selects that controller.
    /// </summary>
    internal class VolumeView : BaseFragment<IVolumeViewModel>, IDialogDisplayedContent
    {
        private VolumeGroupRecyclerAdapter adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            adapter ??= new VolumeGroupRecyclerAdapter();
            return Context.CreateVerticalList(adapter);
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Before the view exists there is no adapter; OnViewCreated runs this again.
            if (ViewModel != null && adapter != null)
            {
                adapter.ParentViewModel = ViewModel;
                adapter.OnItemClickCommand = ViewModel.SelectVolumeControllerCommand;
                adapter.Collection = ViewModel.VolumeControllers;
            }
        }

        public string DialogTitle => ViewModel?.PageTitle;

        public Action OnClose => () => ViewModel?.CommandNavigateBack?.ExecuteIfAble();
    }
}
