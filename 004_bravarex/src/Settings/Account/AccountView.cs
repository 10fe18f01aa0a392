/*
 * Account settings page that lists menu sections in a vertical RecyclerView and wires the logout
 * and account-deletion buttons to view-model commands. The adapter is created once and reattached
 * to each newly inflated RecyclerView. Every Sections change pushes the collection and the select
 * command into the adapter. After the view exists, the fragment registers itself as the view
 * model's ManageSystemsOpenerDelegate, so the view model can ask it to open a URL through an
 * intent.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Account.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Settings.Account
{
    [Page(Label = "Account", Icon = Resource.Drawable.ic_action_person, Order = 60)]
    class AccountView : BaseFragment<IAccountViewModel>, View.IOnClickListener, IManageSystemsOpenerDelegate
    {
        private RecyclerView menuRecyclerView;
        private SettingsMenuAdapter adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_settings, container, false);

            this.menuRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.setting_list_recyclerView);
            
            // Keeps the existing adapter if the fragment's view is inflated again, so items
            // already set on it survive view recreation.
            if (this.adapter == null)
            {
                this.adapter = new SettingsMenuAdapter();
            }
            
            this.menuRecyclerView.SetAdapter(this.adapter);
            this.menuRecyclerView.SetLayoutManager(
                new LinearLayoutManager(
                    this.Context, LinearLayoutManager.Vertical, false));
            
            view.FindViewById(Resource.Id.settings_logout_button).SetOnClickListener(this);
            view.FindViewById(Resource.Id.settings_delete_button).SetOnClickListener(this);
            // The layout is the More page's too: its account row belongs there.
            view.FindViewById(Resource.Id.PeldevioAccountButton).Visibility = ViewStates.Gone;
            
            return view;
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Set after base.OnViewCreated. Until this runs, the view model has no delegate to
            // call OpenManageSystems on.
            this.ViewModel.ManageSystemsOpenerDelegate = this;
        }

        protected override void RegisterPropertyChangeHandlers(
            System.Collections.Generic.IDictionary<string, System.Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(
                nameof(this.ViewModel.Sections),
                this.UpdateAdapter);
        }

        public void OnClick(View v)
        {
            // Clicks from any view other than these two buttons fall through with no action.
            switch (v.Id)
            {
                case Resource.Id.settings_logout_button:
                    this.ViewModel.CommandLogout.ExecuteIfAble();
                    break;
                case Resource.Id.settings_delete_button:
                    this.ViewModel.CommandOpenAccountDeletion.ExecuteIfAble();
                    break;
            }
        }
        
        public void OpenManageSystems(string urlToOpen) => 
            Context.LaunchIntentWithUri(urlToOpen);

        private void UpdateAdapter()
        {
            // Does nothing if the adapter is missing. A single CommandSelect serves taps on every
            // row.
            if (this.adapter != null)
            {
                this.adapter.Collection = this.ViewModel.Sections;
                this.adapter.OnItemClickCommand = this.ViewModel.CommandSelect;
            }
        }

        protected override string PageTitle => this.ViewModel?.PageTitle;
    }
}
