/*
 * Username and password form for signing in to a service. Typing writes into the view model's
 * Username and Password, and changes to those properties write back into the fields only when the
 * text differs. After each Username or Password change the sign-in button's enabled state is read
 * again from CommandLogin.CanExecute. The skip and sign-in buttons forward to their commands,
 * while the error text and the skip button's visibility follow the view model. Text handlers are
 * attached in OnCreateView and OnAttach and removed in OnDetach, which also clears focus from both
 * fields.
 */
using System;
using System.Collections.Generic;

using Android.Views;
using Android.OS;
using Android.Widget;
using Android.Text;

using bravarex.Core.Browse.ViewModels;
using bravarex.ViewUtil;
using bravarex.Extensions;

namespace bravarex.Browse
{
    class ServiceLoginFormView : BaseFragment<IServiceLoginViewModel>, View.IOnClickListener
    {
        /// <summary>
        /// Filled by OnCreateView; the helpers null-check them because property changes can arrive
        /// while no view exists.
        /// </summary>
        private Button? skipButton = null;
        private View? signInButton = null;
        private TextView? errorMessage = null;
        private EditText? usernameEntry = null;
        private EditText? passwordEntry = null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_service_login_form, container, false);
            skipButton = view.FindViewById<Button>(Resource.Id.skipButton);
            errorMessage = view.FindViewById<TextView>(Resource.Id.errorMessage);
            usernameEntry = view.FindViewById<EditText>(Resource.Id.sourceUsernameEntry);
            passwordEntry = view.FindViewById<EditText>(Resource.Id.sourcePasswordEntry);
            // The layout must contain both buttons and both fields, since these calls are not
            // null-checked.
            skipButton.SetOnClickListener(this);

            signInButton = view.FindViewById(Resource.Id.signInButton);
            signInButton.SetOnClickListener(this);
            usernameEntry.TextChanged += UsernameEntry_TextChanged;
            passwordEntry.TextChanged += PasswordEntry_TextChanged;

            return view;
        }

		public override void OnAttach(Android.Content.Context context)
		{
            base.OnAttach(context);
            // The fields are non-null here only if OnCreateView has already run.
            if (usernameEntry != null)
			{
                usernameEntry.TextChanged += UsernameEntry_TextChanged;
            }

            if (passwordEntry != null)
			{
                passwordEntry.TextChanged += PasswordEntry_TextChanged;
            }
        }

		public override void OnDetach()
		{
            base.OnDetach();

            // Focus is cleared and the handlers removed, so the fields stop writing into the view
            // model after detach.
            if (usernameEntry != null)
            {
                usernameEntry.ClearFocus();
                usernameEntry.TextChanged -= UsernameEntry_TextChanged;
            }

            if (passwordEntry != null)
            {
                passwordEntry.ClearFocus();
                passwordEntry.TextChanged -= PasswordEntry_TextChanged;
            }
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add("ErrorMessage", () => UpdateErrorMessage());
            propertyChangeHandlers.Add("ShowErrorMessage", () => UpdateErrorMessage());
            propertyChangeHandlers.Add("ShowSetupLater", () => UpdateSkipButton());
            // Each credential change refreshes its field and then the sign-in button, since the
            // login command's CanExecute may depend on both values.
            propertyChangeHandlers.Add("Username", () => { UpdateUsername(); UpdateSignInButton(); });
            propertyChangeHandlers.Add("Password", () => { UpdatePassword(); UpdateSignInButton(); });
        }

        public void OnClick(View v)
        {
            if (v.Id == Resource.Id.skipButton)
            {
                ViewModel.CommandSkip.ExecuteIfAble();
            }
            else if (v.Id == Resource.Id.signInButton)
            {
                ViewModel.CommandLogin.ExecuteIfAble();
            }
        }

        #region Help methods
        private void UsernameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text typed before a view model is set is dropped.
            if (ViewModel != null)
            {
                // e.Text is a character sequence, so Concat joins it into a string; for example,
                // the characters a and b give "ab", and null gives an empty string.
                var theUsername = e.Text != null ? string.Concat(e.Text) : string.Empty;
                ViewModel.Username = theUsername;
            }
        }

        private void PasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                var newPassword = e.Text != null ? string.Concat(e.Text) : string.Empty;
                ViewModel.Password = newPassword;
            }
        }

        private void UpdateErrorMessage()
        {
            if (errorMessage != null)
            {
                errorMessage.Text = ViewModel.ErrorMessage;
                // The text is set even when ShowErrorMessage hides it, so either property change
                // leaves both in step.
                errorMessage.Visibility = ViewModel.ShowErrorMessage ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private void UpdateSkipButton()
        {
            if (skipButton != null)
            {
                // The skip button is hidden rather than disabled when setup cannot be postponed.
                skipButton.Visibility = ViewModel.ShowSetupLater ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private void UpdateSignInButton()
        {
            // The button follows its command, which takes both a username and a password.
            if (signInButton != null)
            {
                signInButton.Enabled = ViewModel.CommandLogin.CanExecute();
            }
        }

        private void UpdateUsername()
        {
            // Comparing first avoids setting the text again when the change came from typing in
            // this same field.
            if (usernameEntry != null && usernameEntry.Text != ViewModel.Username)
            {
                usernameEntry.Text = ViewModel.Username;
            }
        }

        private void UpdatePassword()
        {
            if (passwordEntry != null && passwordEntry.Text != ViewModel.Password)
            {
                passwordEntry.Text = ViewModel.Password;
            }
        }
        #endregion
    }
}
