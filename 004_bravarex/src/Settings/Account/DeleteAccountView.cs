/*
 * Confirmation screen for deleting the account. Each edit of the text box is copied to the view
 * model's ConfirmationString. Each ConfirmationString change then re-checks whether the delete
 * command can run, enabling the button and colouring its text white or grey to match. Clicking the
 * button runs the delete command only if it is able to.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using bravarex.Core.Settings.Account.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;
using AndroidX.Core.Content;
using TextView = Android.Widget.TextView;

namespace bravarex.Settings.Account
{
    class DeleteAccountView : BaseFragment<IAccountDeletionViewModel>, TextView.IOnEditorActionListener, View.IOnClickListener, Android.Text.ITextWatcher
    {
        private Button deleteButton;
        private EditText confirmTextBox;

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Android.OS.Bundle? savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_settings_delete_account, container, false);

            confirmTextBox = view.FindViewById<EditText>(Resource.Id.confirmationEditText);
            confirmTextBox.SetOnEditorActionListener(this);
            confirmTextBox.AddTextChangedListener(this);

            deleteButton = view.FindViewById<Button>(Resource.Id.deleteAccountButton);
            deleteButton.SetOnClickListener(this);
            
            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.ConfirmationString), UpdateDeleteButton);
        }

        /// <summary>
        /// Button state comes from CanExecute rather than from the text itself, so the view model
        /// alone decides which confirmation text is accepted.
        /// </summary>
        private void UpdateDeleteButton()
        {
            // Skipped until OnCreateView has assigned the button.
            if (deleteButton != null)
            {
                deleteButton.Enabled = ViewModel.CommandDeleteAccount.CanExecute();

                var colorId = deleteButton.Enabled ? Resource.Color.white : Resource.Color.grey;
                var color = ContextCompat.GetColorStateList(Context, colorId);

                deleteButton.SetTextColor(color);
            }
        }

        /// <summary>
        /// Also copies the text when the keyboard action key is pressed. Returning false leaves the
        /// event unconsumed, so the editor's default handling of the action still runs.
        /// </summary>
        public bool OnEditorAction(TextView? v, Android.Views.InputMethods.ImeAction actionId, KeyEvent? e)
        {
            ViewModel.ConfirmationString = v.Text;
            return false;
        }

        public void OnClick(View? v)
        {
            // The id check means a click from any other view never triggers deletion.
            if (v.Id == deleteButton.Id)
            {
                ViewModel.CommandDeleteAccount.ExecuteIfAble();
            }
        }

        /// <inheritdoc/>
        public void AfterTextChanged(Android.Text.IEditable s)
        {
            // Reads the whole text box rather than the changed span, so the view model sees the
            // complete current text after every keystroke.
            ViewModel.ConfirmationString = confirmTextBox.Text;
        }

        /// <inheritdoc/>
        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
        }

        /// <inheritdoc/>
        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
        }

        /// <inheritdoc/>
        protected override string PageTitle => ViewModel?.PageTitle;
    }
}
