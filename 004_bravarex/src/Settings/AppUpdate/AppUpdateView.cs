/*
 * Shows whether an app update is available, the new version's header and its release notes, and
 * sends the user to the store page on request. Property-change handlers, keyed by view-model
 * property names, push Available, Version and Notes into the views found in OnCreateView. Tapping
 * the update button runs the view model's update command, and the view model calls back through
 * Update on the invoker this fragment registers once its view exists.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Settings.AppUpdate.ViewModels;
using bravarex.Extensions;
using bravarex.ValueConverters.Settings;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;

namespace bravarex.Settings.AppUpdate
{
    internal class AppUpdateView : BaseFragment<IAppUpdateViewModel>, IAppUpdateInvoker, View.IOnClickListener
    {
        private Button updateButton;
        private View updateContainer;
        private TextView latestMessageLabel;
        private TextView updateContainerHeader;
        private RecyclerView releaseNoteRecycler;
        /// <summary>
        /// Created once per fragment instance, so the same adapter and its notes are reused when
        /// the view is inflated again.
        /// </summary>
        private AppUpdateReleaseNoteAdapter adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_settings_app_update, container, attachToRoot: false);

            updateButton = view.FindViewById<Button>(Resource.Id.text_button_update);
            updateContainer = view.FindViewById(Resource.Id.about_app_update_available_container);
            latestMessageLabel = view.FindViewById<TextView>(Resource.Id.label_about_app_update_current_version);
            updateContainerHeader = view.FindViewById<TextView>(Resource.Id.label_about_app_update_available_message);
            releaseNoteRecycler = view.FindViewById<RecyclerView>(Resource.Id.app_update_release_note_recycler);

            adapter ??= new();
            releaseNoteRecycler.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, reverseLayout: false));
            releaseNoteRecycler.SetAdapter(adapter);

            updateButton.SetOnClickListener(this);

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Registered here rather than at construction, so the view model's callback reaches a
            // fragment whose view has been created.
            ViewModel.SetUpdateInvoker(this);
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.Available), UpdateIfUpdateAvailable);
            propertyChangeHandlers.Add(nameof(ViewModel.Version), UpdateNewVersionName);
            propertyChangeHandlers.Add(nameof(ViewModel.Notes), UpdateAdapterContents);
        }

        /// <summary>
        /// Available switches between two mutually exclusive states. When it is true, the update
        /// container and button are shown and the up-to-date label is Gone. When it is false, the
        /// reverse holds. Each view is null-checked, so a call before OnCreateView leaves the views
        /// untouched.
        /// </summary>
        private void UpdateIfUpdateAvailable()
        {
            if (updateContainer is not null)
            {
                updateContainer.Visibility = ViewModel.Available ? ViewStates.Visible : ViewStates.Gone;
            }

            if (latestMessageLabel is not null)
            {
                latestMessageLabel.Visibility = ViewModel.Available ? ViewStates.Gone : ViewStates.Visible;
            }

            if (updateButton is not null)
            {
                updateButton.Visibility = ViewModel.Available ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private void UpdateNewVersionName()
        {
            if (updateContainerHeader is not null)
            {
                // The converter builds the header text from the version using the localised text
                // provider.
                updateContainerHeader.Text = UpdateTitleValueConverter
                    .Convert(ViewModel.Version, TextProvider);
            }
        }

        private void UpdateAdapterContents()
        {
            if (adapter is not null)
            {
                adapter.Collection = ViewModel.Notes;
            }
        }

        /// <summary>
        /// Opens the app-store page for this app's own package name, called by the view model
        /// through IAppUpdateInvoker.
        /// </summary>
        public void Update() => Context.LaunchAppStorePageFor(Context.PackageName);

        public void OnClick(View v)
        {
            if (v.Id == Resource.Id.text_button_update)
            {
                ViewModel.CommandUpdate.ExecuteIfAble();
            }
        }

        protected override string PageTitle => ViewModel?.PageTitle;
    }
}
