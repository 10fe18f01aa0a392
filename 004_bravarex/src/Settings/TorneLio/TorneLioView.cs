/*
 * Drives a feedback ticket flow. TorneLioView swaps child fragments as the view model's
 * ViewModelState changes, and all three child fragments use the same view model type. The
 * gather-data child copies the form fields into the view model, marks empty or invalid fields, and
 * runs the send command. The message child shows instructions, or a success or failure message,
 * along with buttons whose meaning depends on the state. The waiting child only shows its layout.
 * States with no matching fragment raise InvalidOperationException.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using bravarex.Core.Settings.TorneLio.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;

namespace bravarex.Settings.TorneLio {
    internal class TorneLioView : StateSwitchingFragment<ETorneLioState, ITorneLioViewModel> {
        protected override Fragment CreateFragmentFor(ETorneLioState state) {
            // Three states share one message fragment, which adjusts its own text and buttons to
            // the current state.
            return state switch {
                ETorneLioState.UpdateAvailable or ETorneLioState.ResultSuccess or ETorneLioState.ResultFailure => new TorneLioMessageView(),
                ETorneLioState.GatherData => new TorneLioGatherDataView(),
                ETorneLioState.SendingTicket => new TorneLioWaitingView(),
                _ => throw new InvalidOperationException(),
            };
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers) {
            propertyChangeHandlers.Add("ViewModelState", UpdateViewModelState);
        }

        private void UpdateViewModelState() {
            MoveToState(ViewModel.ViewModelState);
        }

        /// <summary>
        /// Uses a null-conditional, so the title is null rather than throwing when no view model is
        /// attached yet.
        /// </summary>
        protected override string PageTitle => ViewModel?.PageTitle;
    }

    internal class TorneLioGatherDataView : BaseFragment<ITorneLioViewModel>, View.IOnClickListener {
        private EditText commentText;
        private EditText forenameText;
        private EditText surnameText;
        private EditText emailText;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            var rootView = inflater.Inflate(Resource.Layout.view_tornelio_gather_data, container, false);

            rootView.FindViewById<ScrollView>(Resource.Id.RootView).ConfigureNowPlayingBarPadding();
            commentText = rootView.FindViewById<EditText>(Resource.Id.CommentText);
            forenameText = rootView.FindViewById<EditText>(Resource.Id.ForenameText);
            surnameText = rootView.FindViewById<EditText>(Resource.Id.SurnameText);
            emailText = rootView.FindViewById<EditText>(Resource.Id.EmailText);

            rootView.FindViewById<Button>(Resource.Id.SendButton).SetOnClickListener(this);
            rootView.FindViewById<RadioButton>(Resource.Id.SuggestionRadioButton).SetOnClickListener(this);
            rootView.FindViewById<RadioButton>(Resource.Id.ProblemRadioButton).SetOnClickListener(this);

            return rootView;
        }

        /// <summary>
        /// No property handlers are needed here. The fields are filled from the view model when it
        /// is set and read back when Send is tapped.
        /// </summary>
        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers) { }

        /// <summary>
        /// A field is written only when its text differs from the view model's value, and fields
        /// that have not been created yet are skipped.
        /// </summary>
        protected override void OnViewModelSet() {
            base.OnViewModelSet();
            if (ViewModel == null) return;
            if (forenameText != null && forenameText.Text != ViewModel.Forename) {
                forenameText.Text = ViewModel.Forename;
            }

            if (surnameText != null && surnameText.Text != ViewModel.Surname) {
                surnameText.Text = ViewModel.Surname;
            }

            if (emailText != null && emailText.Text != ViewModel.Email) {
                emailText.Text = ViewModel.Email;
            }

            if (commentText != null && commentText.Text != ViewModel.Comment) {
                commentText.Text = ViewModel.Comment;
            }
        }

        public void OnClick(View v) {
            if(v.Id == Resource.Id.SendButton) {
                // The values are copied into the view model first, because the error checks below
                // read them back from it.
                ViewModel.Forename = forenameText.Text;
                ViewModel.Surname = surnameText.Text;
                ViewModel.Email = emailText.Text;
                ViewModel.Comment = commentText.Text;

                SetEditTextError(forenameText, ViewModel.Forename, ViewModel.ForenameValid);
                SetEditTextError(surnameText, ViewModel.Surname, ViewModel.SurnameValid);
                SetEditTextError(emailText, ViewModel.Email, ViewModel.EmailValid);
                SetEditTextError(commentText, ViewModel.Comment, ViewModel.CommentValid);

                // Error marks are set first, and then the send command is attempted whatever they
                // show.
                ViewModel.CommandSend.ExecuteIfAble();
            } else if(v.Id == Resource.Id.SuggestionRadioButton) {
                // The radio buttons set the ticket type directly: suggestion means Request and
                // problem means Report.
                ViewModel.Type= Linn.Ticketing.ETicketType.Request;
            } else if(v.Id == Resource.Id.ProblemRadioButton) {
                ViewModel.Type = Linn.Ticketing.ETicketType.Report;
            }
        }

        /// <summary>
        /// A null or empty value gets the required-field message before validity is considered. A
        /// valid, non-empty value gets a null error, which clears any earlier mark. For example, an
        /// empty surname shows the required message even if SurnameValid is true.
        /// </summary>
        private static void SetEditTextError(EditText textView, string value, bool isValid) {
            string error = null;
            if(string.IsNullOrEmpty(value)) {
                error = textView.Context.GetString(Resource.String.TorneLioFieldRequired);
            } else if(!isValid) {
                error = textView.Context.GetString(Resource.String.TorneLioFieldInvalid);
            }
            textView.Error = error;
        }
    }

    internal class TorneLioMessageView : BaseFragment<ITorneLioViewModel>, View.IOnClickListener {
        private Button button1;
        private Button button2;
        private TextView messageLabel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            var rootView = inflater.Inflate(Resource.Layout.view_tornelio_message, container, false);

            button1 = rootView.FindViewById<Button>(Resource.Id.Button1);
            button2 = rootView.FindViewById<Button>(Resource.Id.Button2);
            messageLabel = rootView.FindViewById<TextView>(Resource.Id.MessageLabel);

            button1.SetOnClickListener(this);
            button2.SetOnClickListener(this);

            return rootView;
        }

        /// <summary>
        /// The message properties only refresh the label; visibility and button labels follow
        /// ViewModelState.
        /// </summary>
        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers) {
            propertyChangeHandlers.Add("SuccessMessage", UpdateSuccessMessage);
            propertyChangeHandlers.Add("FailureMessage", UpdateFailureMessage);
            propertyChangeHandlers.Add("ViewModelState", UpdateOnStateChange);
        }

        public void OnClick(View v) {
            // What each button does depends on the state. On success, Button1 ends the report. On
            // failure, Button1 sends again and Button2 ends the report. Clicks in any other state
            // are ignored.
            switch(ViewModel.ViewModelState) {
                case ETorneLioState.ResultSuccess:
                    if(v.Id == Resource.Id.Button1) {
                        ViewModel.CommandEndReport.ExecuteIfAble();
                    }
                    break;
                case ETorneLioState.ResultFailure:
                    if(v.Id == Resource.Id.Button1) {
                        ViewModel.CommandSend.ExecuteIfAble();
                    } else if(v.Id == Resource.Id.Button2) {
                        ViewModel.CommandEndReport.ExecuteIfAble();
                    }
                    break;
            }
        }

        private void UpdateOnStateChange() {
            switch(ViewModel.ViewModelState) {
                // UpdateAvailable shows only the instruction text. Any state without a case here
                // hides the label and both buttons.
                case ETorneLioState.UpdateAvailable:
                    button1.Visibility = ViewStates.Gone;
                    button2.Visibility = ViewStates.Gone;
                    messageLabel.Visibility = ViewStates.Visible;
                    messageLabel.Text = Context.GetString(Resource.String.TorneLioMessageViewInstruction);
                    break;
                case ETorneLioState.ResultSuccess:
                    button1.Visibility = ViewStates.Visible;
                    button1.Text = Context.GetString(Resource.String.TorneLioDone);
                    button2.Visibility = ViewStates.Gone;
                    messageLabel.Visibility = ViewStates.Visible;
                    messageLabel.Text = ViewModel.SuccessMessage;
                    break;
                case ETorneLioState.ResultFailure:
                    button1.Visibility = ViewStates.Visible;
                    button1.Text = Context.GetString(Resource.String.TorneLioTryAgain);
                    button2.Visibility = ViewStates.Visible;
                    button2.Text = Context.GetString(Resource.String.TorneLioDone);
                    messageLabel.Visibility = ViewStates.Visible;
                    messageLabel.Text = ViewModel.FailureMessage;
                    break;
                default:
                    button1.Visibility = ViewStates.Gone;
                    button2.Visibility = ViewStates.Gone;
                    messageLabel.Visibility = ViewStates.Gone;
                    break;
            }
        }

        private void UpdateFailureMessage() {
            if(messageLabel != null) {
                // The text is applied only in the matching state, so a late failure message cannot
                // overwrite the success text or the instruction.
                if(ViewModel.ViewModelState == ETorneLioState.ResultFailure) {
                    messageLabel.Text = ViewModel.FailureMessage;
                }
            }
        }

        private void UpdateSuccessMessage() {
            if(messageLabel != null) {
                if(ViewModel.ViewModelState == ETorneLioState.ResultSuccess) {
                    messageLabel.Text = ViewModel.SuccessMessage;
                }
            }
        }
    }

    /// <summary>
    /// Has no fields or property handlers; it only inflates the layout shown while the state is
    /// SendingTicket.
    /// </summary>
    internal class TorneLioWaitingView : BaseFragment<ITorneLioViewModel> {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            var rootView = inflater.Inflate(Resource.Layout.view_tornelio_waiting, container, false);
            return rootView;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers) { }
    }
}
