using System;
using System.Collections.Generic;
using System.Linq;

using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

using bravarex.Core.Common.ViewModels.Actions;
using bravarex.Core.Common.ViewModels.Actions.Model;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Common.Actions
{
    /// <summary>
    /// Lists the actions for the chosen items, section by section; a tap on an action runs it.
    /// </summary>
    internal class ActionsView : BaseFragment<IActionsViewModel>, IDialogDisplayedContent
    {
        private ActionsAdapter adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            adapter ??= new ActionsAdapter();
            return Context.CreateVerticalList(adapter);
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(IActionsViewModel.NewSections), UpdateSections);
        }

        private void UpdateSections()
        {
            if (adapter != null && ViewModel != null)
            {
                // Each section's title row is followed by its action rows.
                adapter.Collection = ViewModel.NewSections.SelectMany(s => s.Actions.Cast<object>().Prepend(s.Title)).ToList();
                adapter.OnItemClickCommand = ViewModel.CommandExecuteAction;
            }
        }

        public string DialogTitle => ViewModel?.PageTitle;

        public Action OnClose => () => ViewModel?.CommandNavigateBack?.ExecuteIfAble();

        /// <summary>
        /// Section titles (strings) and actions in one list; only the action rows take taps.
        /// </summary>
        private class ActionsAdapter : PeldevioRecyclerViewAdapter<object>
        {
            private const int kItemTypeSection = 0;
            private const int kItemTypeAction = 1;

            public override int GetItemViewType(int position) => GetItemAt(position) is IUiAction ? kItemTypeAction : kItemTypeSection;

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                if (viewType == kItemTypeSection)
                {
                    return new PeldevioRecyclerViewViewHolder(LayoutInflater.Inflate(Resource.Layout.actions_section_header, parent, false));
                }

                var view = LayoutInflater.Inflate(Resource.Layout.cell_settings_menuitem, parent, false);
                view.SetOnClickListener(this);
                return new PeldevioRecyclerViewViewHolder(view);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var item = GetItemAt(position);
                if (item is IUiAction action)
                {
                    holder.ItemView.FindViewById<TextView>(Resource.Id.TextViewTitle).Text = action.Text;
                }
                else
                {
                    holder.ItemView.FindViewById<TextView>(Resource.Id.actions_section_title).Text = item as string;
                }
            }
        }
    }
}
