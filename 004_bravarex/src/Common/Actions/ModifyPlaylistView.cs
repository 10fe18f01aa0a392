/*
 * Lets the user edit a playlist's name and description. Each field is filled from the view model's
 * current value only while it is empty. Every text change pushes both fields into NewName and
 * NewDescription, and the update button is enabled only when the update command can execute.
 * Update and cancel taps, and closing the dialog, run the matching view-model commands.
 */
using System;
using System.Collections.Generic;

using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Provider;

using bravarex.Core.Common.ViewModels.ModifyPlaylistMetadata;
using bravarex.Extensions;
using bravarex.ViewUtil;

using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;

using CyreTro.Os.App;

namespace bravarex.Common.Actions
{
    internal class ModifyPlaylistView : BaseFragment<IModifyPlaylistMetadataViewModel>, View.IOnClickListener, ITextWatcher, IDialogDisplayedContent
    {
        private Button? updateButton = null;
        private EditText? playlistName;
        private EditText? playlistDescription;

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            var root = inflater.Inflate(Resource.Layout.DatumModifyMetadata, container, false);
            if (root != null)
            {
                playlistName = root.FindViewById<EditText>(Resource.Id.metadata_name_input);
                playlistDescription = root.FindViewById<EditText>(Resource.Id.metadata_description_input);
                updateButton = root.FindViewById<Button>(Resource.Id.modify_update_button);

                // Both fields share this watcher, so an edit in either one sends both values
                // again.
                playlistName?.AddTextChangedListener(this);
                playlistDescription?.AddTextChangedListener(this);
                updateButton?.SetOnClickListener(this);
                root.FindViewById(Resource.Id.modify_cancel_button)?.SetOnClickListener(this);
            }

            return root;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.CurrentName), UpdatePlaylistName);
            propertyChangeHandlers.Add(nameof(ViewModel.CurrentDescription), UpdatePlaylistDescription);
        }

        public void OnClick(View? v)
        {
            if (v?.Id == Resource.Id.modify_update_button)
            {
                ViewModel.CommandUpdateDetails.ExecuteIfAble();
            }

            else if (v?.Id == Resource.Id.modify_cancel_button)
            {
                ViewModel.CommandCancel.ExecuteIfAble();
            }
        }

        #region ITextWatcher

        public void AfterTextChanged(IEditable? s)
        {
            /* NoOp */
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence? s, int start, int count, int after)
        {
            /* NoOp */
        }

        /// <summary>
        /// The work happens in OnTextChanged, since AfterTextChanged is empty here. Example: typing
        /// in the description also rewrites NewName from the name field, and then CanExecute
        /// decides whether the button is enabled.
        /// </summary>
        public void OnTextChanged(Java.Lang.ICharSequence? s, int start, int before, int count)
        {
            if (ViewModel == null)
            {
                return;
            }

            // Update the view model as the name changes
            if (playlistName != null)
            {
                ViewModel.NewName = playlistName.Text;
            }

            if (playlistDescription != null)
            {
                ViewModel.NewDescription = playlistDescription.Text;
            }

            if (updateButton != null)
            {
                updateButton.Enabled = ViewModel.CommandUpdateDetails.CanExecute();
            }
        }
        #endregion ITextWatcher

        /// <summary>
        /// Fills the field only while it is empty, so a later CurrentName change cannot overwrite
        /// what the user typed. Setting Text also fires the text watcher, which copies the
        /// filled-in name into NewName and re-checks the button.
        /// </summary>
        private void UpdatePlaylistName()
        {
            if (playlistName != null && string.IsNullOrEmpty(playlistName.Text))
            {
                playlistName.Text = ViewModel.CurrentName;
            }
        }

        /// <summary>
        /// Follows the same rule as the name: an empty description field takes CurrentDescription,
        /// and the watcher then passes it on to NewDescription.
        /// </summary>
        private void UpdatePlaylistDescription()
        {
            if (playlistDescription != null && string.IsNullOrEmpty(playlistDescription.Text))
            {
                playlistDescription.Text = ViewModel.CurrentDescription;
            }
        }

        public string DialogTitle => ViewModel?.PageTitle ?? string.Empty;

        /// <summary>
        /// Closing the dialog runs the same cancel command as the cancel button.
        /// </summary>
        public Action? OnClose => () => ViewModel.CommandCancel.ExecuteIfAble();
    }
}
