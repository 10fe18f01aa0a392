/*
 * Settings page fragment that shows the account status, a log-in or log-out prompt, and a vertical
 * list of settings sections. OnCreateView inflates the layout and keeps references to the views it
 * needs. Handlers registered with the base fragment refresh the account text when IsLoggedIn or
 * Email changes, and reload the menu when Sections changes. Tapping the account button runs the
 * view model's account command.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Settings.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;

namespace bravarex.Settings {
    internal class SettingsView : BaseFragment<ISettingsViewModel>, View.IOnClickListener {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            var rootView = inflater.Inflate(Resource.Layout.view_settings, container, false);

            rootView.FindViewById<NestedScrollView>(Resource.Id.RootView).ConfigureNowPlayingBarPadding();

            peldevioAccountText = rootView.FindViewById<TextView>(Resource.Id.PeldevioAccountText);
            peldevioAccountPrompt = rootView.FindViewById<Button>(Resource.Id.PeldevioAccountPrompt);
            settingsMenuList = rootView.FindViewById<RecyclerView>(Resource.Id.SettingsMenuList);

            settingsMenuList.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            adatper = new SettingsMenuAdapter();
            settingsMenuList.SetAdapter(adatper);
            // Tells the RecyclerView that its own size does not depend on the adapter's contents.
            settingsMenuList.HasFixedSize = true;

            rootView.FindViewById(Resource.Id.PeldevioAccountButton).SetOnClickListener(this);
            // The layout is the account page's too: its log out and delete buttons belong there.
            rootView.FindViewById(Resource.Id.settings_logout_button).Visibility = ViewStates.Gone;
            rootView.FindViewById(Resource.Id.settings_delete_button).Visibility = ViewStates.Gone;

            return rootView;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers) {
            propertyChangeHandlers.Add("IsLoggedIn", UpdatePeldevioAccountView);
            propertyChangeHandlers.Add("Email", UpdatePeldevioAccountView);
            propertyChangeHandlers.Add("Sections", UpdateSettingsMenu);
        }

        private void UpdatePeldevioAccountView() {
            // Returns early while the views have not been created yet.
            if (peldevioAccountText == null) return;

            if (ViewModel.IsLoggedIn) {
                // The email address goes on a second line under the logged-in label.
                peldevioAccountText.Text = GetString(Resource.String.SettingsViewLoggedInWith) + "\r\n" + ViewModel.Email;
                peldevioAccountPrompt.Text = GetString(Resource.String.SettingsViewLogOut);
            } else {
                // In each state, the prompt names the opposite action: log out when logged in, log
                // in otherwise.
                peldevioAccountText.SetText(Resource.String.SettingsViewNotLoggedIn);
                peldevioAccountPrompt.Text = GetString(Resource.String.SettingsViewLogIn);
            }
        }

        private void UpdateSettingsMenu() {
            if (adatper == null) return;

            // Both the items and the click command are taken again from the view model on every
            // Sections change.
            adatper.Collection = ViewModel.Sections;
            adatper.OnItemClickCommand = ViewModel.CommandSelect;
        }

        protected override string PageTitle => ViewModel.PageTitle;

        private Button peldevioAccountPrompt;

        private TextView peldevioAccountText;

        private RecyclerView settingsMenuList;

        private SettingsMenuAdapter adatper;

        public void OnClick(View v) {
            if(v.Id == Resource.Id.PeldevioAccountButton) {
                // Only the account button is registered with this listener, but the id is still
                // checked.
                ViewModel.CommandAccount.ExecuteIfAble();
            }
        }
    }
}
