/*
 * Binds a room-name field, a state message and Retry and Save buttons to the view model. Typing
 * reaches NewRoomName through OnTextChanged, and a NewRoomName change comes back through
 * UpdateRoomName only where it differs, so the two never loop. A state change updates the message
 * and the Retry button, then validity. Validity enables Save from CommandSave.CanExecute and marks
 * the field with the allowed name lengths. Both buttons share one click handler that tells them
 * apart by id.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using bravarex.Core.Configuration.DeviceConfiguration.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Configuration
{
    /// <summary>
    /// Renames the room of a device: the name is sent to the view model as the user types, and Save
    /// writes it to the device; a failed save offers a retry.
    /// </summary>
    internal class ConfigurableDeviceDetailsView : BaseFragment<IConfigurableDeviceDetailsViewModel>, View.IOnClickListener, ITextWatcher, IDialogDisplayedContent
    {
        private EditText roomName;
        private TextView stateMessage;
        private View retryButton;
        private View saveButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_configure_room, container, false);

            roomName = view.FindViewById<EditText>(Resource.Id.configuration_room_name);
            stateMessage = view.FindViewById<TextView>(Resource.Id.configuration_state_message);
            retryButton = view.FindViewById(Resource.Id.configuration_retry_button);

            // The fragment is its own text watcher; only OnTextChanged acts.
            roomName.AddTextChangedListener(this);
            retryButton.SetOnClickListener(this);
            saveButton = view.FindViewById(Resource.Id.configuration_save_button);
            saveButton.SetOnClickListener(this);

            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.NewRoomName), UpdateRoomName);
            propertyChangeHandlers.Add(nameof(ViewModel.ViewModelState), UpdateState);
            propertyChangeHandlers.Add(nameof(ViewModel.StateMessage), UpdateState);
            propertyChangeHandlers.Add(nameof(ViewModel.IsRoomNameValid), UpdateValidity);
            propertyChangeHandlers.Add(nameof(ViewModel.HasRoomNameChanged), UpdateValidity);
        }

        /// <summary>
        /// Clicks from views with any other id are ignored.
        /// </summary>
        public void OnClick(View v)
        {
            if (v.Id == Resource.Id.configuration_save_button)
            {
                ViewModel.CommandSave.ExecuteIfAble();
            }
            else if (v.Id == Resource.Id.configuration_retry_button)
            {
                ViewModel.CommandRetry.ExecuteIfAble();
            }
        }

        private void UpdateRoomName()
        {
            // The field is only written when it differs, so the user's typing is not echoed back.
            if (roomName != null && roomName.Text != ViewModel.NewRoomName)
            {
                roomName.Text = ViewModel.NewRoomName;
            }
        }

        private void UpdateState()
        {
            if (stateMessage != null)
            {
                stateMessage.Text = ViewModel.StateMessage;
                // Retry is shown only in the Error state.
                retryButton.Visibility = ViewModel.ViewModelState == EConfigurableDeviceDetailsViewModelState.Error ? ViewStates.Visible : ViewStates.Gone;
            }
            // A state change can change whether Save may run, so validity is refreshed as well; it
            // runs even when the message view is absent, behind its own check.
            UpdateValidity();
        }

        // Save is offered only when the view model would save; a name of the wrong length says what is needed.
        private void UpdateValidity()
        {
            if (roomName != null)
            {
                saveButton.Enabled = ViewModel.CommandSave.CanExecute();
                // The resource text is formatted with the minimum as argument 0 and the maximum as
                // argument 1; a null Error clears the field's mark.
                roomName.Error = ViewModel.IsRoomNameValid ? null : string.Format(GetString(Resource.String.configuration_name_length), ViewModel.MinimumRoomNameLength, ViewModel.MaximumRoomNameLength);
            }
        }

        public void AfterTextChanged(IEditable s) { }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after) { }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
            // Setting the field from UpdateRoomName raises this event too; the comparison keeps an
            // equal value from being written back.
            if (ViewModel != null && ViewModel.NewRoomName != roomName.Text)
            {
                ViewModel.NewRoomName = roomName.Text;
            }
        }

        public string DialogTitle => ViewModel?.PageTitle;

        /// <summary>
        /// Closing the dialog runs CommandCancel rather than saving.
        /// </summary>
        public Action OnClose => () => ViewModel?.CommandCancel?.ExecuteIfAble();
    }
}
