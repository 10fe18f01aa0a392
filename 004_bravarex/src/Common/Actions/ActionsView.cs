/*
 * Lists the view model's sections of actions in a vertical list and, while the view model is in
 * one of its login states, shows a password form in the list's place. The sections are flattened
 * into one adapter list of title strings and action objects, and taps on action rows reach
 * CommandExecuteAction through the adapter. The password field and the view model's Password
 * follow each other both ways: typing writes the view model, and a Password change writes the
 * field only where it differs. The form's visibility, error text and button state are refreshed
 * whenever the state, the error message or the login command changes.
 */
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
    /// Lists the actions for the chosen items, section by section; a tap on an action runs it. An action
    /// that needs the service's password shows the password form in the list's place.
    /// </summary>
    internal class ActionsView : BaseFragment<IActionsViewModel>, IDialogDisplayedContent, View.IOnClickListener
    {
        private ActionsAdapter adapter;
        private View actionsList;
        private View loginForm;
        private EditText passwordEntry;
        private TextView loginError;
        private Button loginButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The ??= keeps the adapter and its items when the view is created again.
            adapter ??= new ActionsAdapter();
            var view = (ViewGroup)inflater.Inflate(Resource.Layout.actions_view, container, false);
            actionsList = Context.CreateVerticalList(adapter);
            // Inserted at index 0, the list stands before the layout's own children, the login
            // form among them.
            view.AddView(actionsList, 0);
            loginForm = view.FindViewById(Resource.Id.actions_login);
            passwordEntry = view.FindViewById<EditText>(Resource.Id.actions_login_password);
            loginError = view.FindViewById<TextView>(Resource.Id.actions_login_error);
            loginButton = view.FindViewById<Button>(Resource.Id.actions_login_button);
            loginButton.SetOnClickListener(this);
            // Each keystroke is written to the view model; before a view model is set, the text
            // stays only in the field.
            passwordEntry.TextChanged += (sender, e) =>
            {
                if (ViewModel != null)
                {
                    ViewModel.Password = passwordEntry.Text;
                }
            };
            return view;
        }

        /// <summary>
        /// Three properties lead to UpdateLoginForm because the form's look depends on all three.
        /// </summary>
        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(IActionsViewModel.NewSections), UpdateSections);
            propertyChangeHandlers.Add(nameof(IActionsViewModel.ViewModelState), UpdateLoginForm);
            propertyChangeHandlers.Add(nameof(IActionsViewModel.ErrorMessage), UpdateLoginForm);
            propertyChangeHandlers.Add(nameof(IActionsViewModel.CommandLogin), UpdateLoginForm);
            propertyChangeHandlers.Add(nameof(IActionsViewModel.Password), UpdatePassword);
        }

        public void OnClick(View v)
        {
            // Only the login button has this fragment as its click listener, so any click here is
            // a login attempt, run only if the command can execute.
            ViewModel?.CommandLogin.ExecuteIfAble();
        }

        private void UpdateLoginForm()
        {
            if (loginForm != null)
            {
                // Example: LoginForm or LoggingIn shows the form and hides the list; any other
                // state does the reverse, so the two never show together.
                var login = ViewModel.ViewModelState == EActionsViewModelState.LoginForm || ViewModel.ViewModelState == EActionsViewModelState.LoggingIn;
                loginForm.Visibility = login ? ViewStates.Visible : ViewStates.Gone;
                actionsList.Visibility = login ? ViewStates.Gone : ViewStates.Visible;
                loginError.Text = ViewModel.ErrorMessage;
                // A null or empty message hides the error label instead of leaving an empty gap.
                loginError.Visibility = string.IsNullOrEmpty(ViewModel.ErrorMessage) ? ViewStates.Gone : ViewStates.Visible;
                // The button follows its command, which takes a password and no login under way.
                loginButton.Enabled = ViewModel.CommandLogin.CanExecute();
            }
        }

        private void UpdatePassword()
        {
            // Only a differing value is written: setting the text raises TextChanged, which writes it back.
            if (passwordEntry != null && passwordEntry.Text != (ViewModel.Password ?? string.Empty))
            {
                passwordEntry.Text = ViewModel.Password;
            }
        }

        private void UpdateSections()
        {
            // Example: section A with actions a1 and a2, then section B with b1, gives the rows A,
            // a1, a2, B, b1.
            if (adapter != null && ViewModel != null)
            {
                // Each section's title row is followed by its action rows.
                adapter.Collection = ViewModel.NewSections.SelectMany(s => s.Actions.Cast<object>().Prepend(s.Title)).ToList();
                adapter.OnItemClickCommand = ViewModel.CommandExecuteAction;
            }
        }

        public string DialogTitle => ViewModel?.PageTitle;

        /// <summary>
        /// ViewModel is read when the close runs, not when this property is read.
        /// </summary>
        public Action OnClose => () => ViewModel?.CommandNavigateBack?.ExecuteIfAble();

        /// <summary>
        /// Section titles (strings) and actions in one list; only the action rows take taps.
        /// </summary>
        private class ActionsAdapter : PeldevioRecyclerViewAdapter<object>
        {
            /// <summary>
            /// Any item that is not an IUiAction is drawn as a section title.
            /// </summary>
            private const int kItemTypeSection = 0;
            private const int kItemTypeAction = 1;

            public override int GetItemViewType(int position) => GetItemAt(position) is IUiAction ? kItemTypeAction : kItemTypeSection;

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                if (viewType == kItemTypeSection)
                {
                    // Title rows get no click listener, so a tap on them does nothing.
                    return new PeldevioRecyclerViewViewHolder(LayoutInflater.Inflate(Resource.Layout.actions_section_header, parent, false));
                }

                var view = LayoutInflater.Inflate(Resource.Layout.cell_settings_menuitem, parent, false);
                // The adapter itself listens to action rows' clicks.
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
                    // A non-string item gives a null title.
                    holder.ItemView.FindViewById<TextView>(Resource.Id.actions_section_title).Text = item as string;
                }
            }
        }
    }
}
