/*
 * Shows a cloud playlist root view model's Snapshot as a vertical list and adds an edit toggle to
 * the toolbar. The adapter is created once and kept when the view is rebuilt. Each Snapshot change
 * hands the adapter the collection, the browse, actions and rename commands, and a delete
 * callback. Tapping the toolbar button flips edit mode on the adapter, updates the button text,
 * and hides the soft keyboard when leaving edit mode. Deleting goes through a confirmation dialog
 * whose positive button runs the view model's delete command with a one-item collection.
 */
using Android.Content;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Views.InputMethods;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Commands;
using CyreTro.Os.App;
using bravarex.Core.Browse.CloudPlaylist.ViewModels;
using bravarex.Core.Support.Extensions;
using bravarex.Core.ValueConverters.MediaMetadata;
using bravarex.Extensions;
using bravarex.ViewUtil;
using System;
using System.Collections;
using System.Collections.Generic;

namespace bravarex.Browse
{
    class CloudPlaylistContentView : BaseFragment<ICloudPlaylistRootViewModel>, View.IOnClickListener
    {
        /// <summary>
        /// One tag manager for the fragment's lifetime, handed to the adapter when it is first
        /// created.
        /// </summary>
        private readonly ITagManager tagManager = new TagManager();
        private CloudPlaylistAdapter adapter;
        private bool editMode;

        private Button toolbarHeaderButton;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var recyclerView = Context.CreateRecyclerViewSupportingStateRestoration();
            recyclerView.ConfigureNowPlayingBarPadding();

            // Reusing an existing adapter keeps its collection, commands and edit mode when the
            // view is rebuilt.
            if (adapter == null)
            {
                adapter = new CloudPlaylistAdapter(tagManager);
            }

            recyclerView.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            recyclerView.SetAdapter(adapter);

            return recyclerView;
        }

        protected override void SetupToolbar(LinearLayout lhs, LinearLayout rhs)
        {
            toolbarHeaderButton = Context.CreateTextToolbarButton(Resource.String.cloudplaylist_header_edit);
            // The fragment itself is the click listener, and OnClick tells this button apart by
            // comparing against this field.
            toolbarHeaderButton.SetOnClickListener(this);

            rhs.AddView(toolbarHeaderButton);
        }

        protected override void TeardownToolbar(LinearLayout lhs, LinearLayout rhs)
        {
            // The guard makes teardown a no-op when the button was never created or was already
            // removed.
            if (toolbarHeaderButton != null)
            {
                rhs.RemoveView(toolbarHeaderButton);
                toolbarHeaderButton.Dispose();
                toolbarHeaderButton = null;
            }
        }

        public void OnClick(View v)
        {
            // Clicks are ignored until the adapter exists, so the editMode field and the adapter's
            // EditMode never drift apart.
            if (v == toolbarHeaderButton
                && adapter != null)
            {
                editMode = !editMode;
                adapter.EditMode = editMode;

                toolbarHeaderButton.SetEditButtonText(editMode);

                DismissKeyboardIfRequired();
            }
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add("Snapshot", UpdateAdapter);
        }

        private void UpdateAdapter()
        {
            if (adapter != null)
            {
                adapter.Collection = ViewModel.Snapshot;
                adapter.OnItemClickCommand = ViewModel.CommandBrowse;
                adapter.OnItemActionsPressCommand = ViewModel.CommandShowActions;
                adapter.RenameCommand = ViewModel.CommandRenamePlaylist;
                adapter.DeleteCallback = ConfirmDeletePlaylist;
            }
        }

        private void DismissKeyboardIfRequired()
        {
            // The keyboard is hidden only when edit mode has just been switched off. Switching it
            // on leaves any shown keyboard alone.
            if (editMode) return;

            var imm = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
            if (imm == null) return;

            imm.HideSoftInputFromWindow(View.WindowToken, HideSoftInputFlags.None);
        }

        private void ConfirmDeletePlaylist(IMediaDatum datum)
        {
            if (datum == null) return;

            // The delete command takes an enumerable, so the single datum is wrapped in a
            // one-element array.
            var playlists = new[] { datum } as IEnumerable;

            var builder = new AlertDialog.Builder(Context);
            builder.SetTitle(Resource.String.cloudplaylist_delete_dialog_title);

            var content = Resources.GetString(Resource.String.cloudplaylist_delete_dialog_message);
            var playlistTitle = MediaMetadataTitleValueConverter.Convert(datum);
            // The localized message is a format string that receives the playlist title as its
            // first argument.
            var text = string.Format(content, playlistTitle);
            builder.SetMessage(text);

            builder.SetPositiveButton(Resource.String.cloudplaylist_delete_dialog_yes, (_, __) => ViewModel.CommandDeletePlaylists.ExecuteIfAble(playlists));
            // The negative button does nothing beyond the dialog's default dismissal.
            builder.SetNegativeButton(Resource.String.cloudplaylist_delete_dialog_no, (_, __) => { });

            builder.Create().Show();
        }
    }
}
