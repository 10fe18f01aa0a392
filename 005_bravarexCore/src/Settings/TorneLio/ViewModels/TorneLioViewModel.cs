/*
 * Backs the form that sends a problem report or an enhancement request, and also shows app update
 * details. Edits to the name, email and comment fields are trimmed and length-checked, and each is
 * dispatched to the store only when valid. The send command stays disabled until all four fields
 * are non-empty and valid. A store subscription pushes the store's values back into the fields,
 * message, update details and prefix, then derives which screen state to show. Ending a report
 * dispatches a reset and navigates to the root or back, depending on how the form was opened.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Text.RegularExpressions;

using Linn.Ticketing;

using MvvmCross.Commands;

using meldaTo;
using Redux;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.AppUpdate.Store;
using bravarex.Core.Settings.AppUpdate.ViewModels;
using bravarex.Core.Settings.TorneLio.Store;
using ILog = meldaTo.ILog;

namespace bravarex.Core.Settings.TorneLio.ViewModels
{
    public class TorneLioViewModel
        : MoreViewModelBase<TorneLioViewModelParams>
        , ITorneLioViewModel
    {
        public TorneLioViewModel()
        {
            // The form starts in the update state until a store notification recalculates the
            // state. DidMoveToState then tells bindings that ViewModelState changed.
            viewModelState = new ViewModelStateComponent<ETorneLioState>(ETorneLioState.UpdateAvailable, DidMoveToState);

            forename = string.Empty;
            surname = string.Empty;
            email = string.Empty;
            comment = string.Empty;
            forenameValid = true;
            surnameValid = true;
            emailValid = true;
            commentValid = true;
            Message = string.Empty;
            // Starts as an empty read-only list, so bindings never see null before the store
            // supplies notes.
            notes = new List<string>().AsReadOnly();

            CommandSend = new MvxCommand(
                () =>
                {
                    // When a prefix is set, the sent comment is "prefix:comment"; for example,
                    // prefix "X" with comment "abc" sends "X:abc". ValidateComment reserves room
                    // for the prefix and the colon.
                    string entryPoint = string.IsNullOrEmpty(EntryPoint) ? Comment : $"{EntryPoint}:{Comment}";
                    Dispatch(new TorneLioSend(
                        Type,
                        Forename,
                        Surname,
                        Email,
                        entryPoint));
                },
                CanSend);

            // Update runs only when the contact state object, the update flag or the update state
            // changes. Anonymous types compare member by member, and TorneLioState uses reference
            // equality, so every replaced contact state counts as new.
            storeSubscription = store.DistinctUntilChanged(state => new
                {
                    TorneLio = state.Settings.TorneLio,
                    UpdateAvailable = state.Settings.AppUpdate.Available,
                    AppUpdateState = state.Settings.AppUpdate
                })
                .Subscribe(
                    state =>
                    {
                        // Exceptions from Update are caught and logged, so a failure while
                        // applying one state does not escape the notification.
                        try
                        {
                            Update(state);
                        }
                        catch (Exception ex)
                        {
                            MvvmCross.Mvx.IoCProvider.Resolve<ILog>()
                                .With(nameof(TorneLioViewModel), "ctr()")
                                .Write($"Subscribe error {ex.Message}");
                        }
                    });

            // Make the Update Command available even before we have an invoker
            CommandUpdate = new MvxCommand(() => 
            {
                // This is a placeholder body. Its false predicate keeps the command disabled, so
                // the log line records only an execution forced before SetUpdateInvoker replaces
                // the command.
                MvvmCross.Mvx.IoCProvider.Resolve<ILog>()
                                .With(nameof(TorneLioViewModel), nameof(CommandUpdate))
                                .Write($"{nameof(CommandUpdate)} has not be set");
            }, () => false);
            // A new report clears the outcome and comment but stays on this view. Ending a report
            // also navigates away.
            CommandNewReport = new MvxCommand(Reset);
            CommandEndReport = new MvxCommand(PerformEndReport);

            PageTitle = textProvider.Text("Settings.Contact.Linn", "Contact Fernhill");
            FailureMessage = textProvider.Text("Settings.TorneLio.Failure.Message", "We’re having a problem processing your report at the moment.");
            SuccessMessage = textProvider.Text("Settings.TorneLio.Success.Message", "Thanks for the report.\n\nIt will be reviewed by one of our support team and we will contact you if we require further information.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops store notifications so Update no longer runs against a disposed view
                // model.
                storeSubscription.Dispose();
            }

            base.Dispose(disposing);
        }

        public override void OnInitialized()
        {
        }

        public override void Prepare(TorneLioViewModelParams parameter)
        {
            base.Prepare(parameter);
            // PerformEndReport reads this to choose between returning to the root and going back.
            PresentedFromMainView = parameter.PresentedFromMainView;
        }

        // State

        public ETorneLioState ViewModelState => viewModelState.CurrentState;

        // Property

        public ETicketType Type
        {
            get => type;
            set
            {
                // Both derived texts depend on the ticket type, so their bindings are told to
                // refresh.
                SetProperty(ref type, value);
                RaisePropertyChanged(nameof(TicketTypeText));
                RaisePropertyChanged(nameof(CommentHeaderText));
            }
        }

        public bool PresentedFromMainView { get; private set; }

        // Ticket Type

        public string TicketTypeText
        {
            get
            {
                // Only the report and request types have texts. Any other value throws, so Type
                // must hold one of them whenever this is read.
                switch (Type)
                {
                    case ETicketType.Report:
                        return textProvider.Text("Settings.TorneLio.TicketTypeReport", "Reporting");
                    case ETicketType.Request:
                        return textProvider.Text("Settings.TorneLio.TicketTypeRequest", "Requesting");
                    default:
                        throw new ArgumentException("Ticket type not recognised");
                }
            }
        }

        // Forename

        public string Forename
        {
            get => forename;
            set
            {
                SetForename(value);
            }
        }

        public bool ForenameValid
        {
            get => forenameValid;
            private set => SetProperty(ref forenameValid, value);
        }

        private bool ForenameEmpty => string.IsNullOrEmpty(Forename);

        // Surname

        public string Surname
        {
            get => surname;
            set
            {
                SetSurname(value);
            }
        }

        public bool SurnameValid
        {
            get => surnameValid;
            private set => SetProperty(ref surnameValid, value);
        }

        private bool SurnameEmpty => string.IsNullOrEmpty(Surname);

        // Email

        public string Email
        {
            get => email;
            set
            {
                SetEmail(value);
            }
        }

        public bool EmailValid
        {
            get => emailValid;
            private set => SetProperty(ref emailValid, value);
        }

        private bool EmailEmpty => string.IsNullOrEmpty(Email);

        // Comment 

        public string CommentHeaderText
        {
            get
            {
                switch (Type)
                {
                    case ETicketType.Report:
                        return textProvider.Text("Settings.TorneLio.ReportCommentHeader", "Please provide us with the necessary steps to reproduce your problem and explain the results you expected.");
                    case ETicketType.Request:
                        return textProvider.Text("Settings.TorneLio.EnhancementCommentHeader", "Please provide us with a description of how you would like the app to be enhanced.");
                    default:
                        throw new ArgumentException("Ticket type not recognised");
                }
            }
        }

        public string Comment
        {
            get => comment;
            set
            {
                SetComment(value);
            }
        }

        public bool CommentValid
        {
            get => commentValid;
            private set => SetProperty(ref commentValid, value);
        }

        private bool CommentEmpty => string.IsNullOrEmpty(Comment);

        // Send 

        public IMvxCommand CommandSend { get; private set; }

        public string Message
        {
            get => message;
            private set => SetProperty(ref message, value);
        }

        public string FailureMessage { get; }

        public string SuccessMessage { get; }

        // Support

        public string EntryPoint
        {
            get => entryPoint;
            private set
            {
                SetEntrypoint(value);
            }
        }

        // Update

        public IMvxCommand CommandUpdate { get; private set; }

        public IReadOnlyList<string> Notes
        {
            get => notes;
            private set => SetProperty(ref notes, value);
        }

        public bool Available
        {
            get => available;
            private set => SetProperty(ref available, value);

        }

        public string Version
        {
            get => version;
            private set => SetProperty(ref version, value);
        }

        // private

        private bool CanSend()
        {
            // Both conditions are needed because a null or empty name passes the length check.
            // Each Set method raises RaiseCanExecuteChanged after an edit, so the send button
            // follows the fields as they change.
            return !ForenameEmpty && ForenameValid
                && !SurnameEmpty && SurnameValid
                && !EmailEmpty && EmailValid
                && !CommentEmpty && CommentValid;
        }

        public void SetUpdateInvoker(IAppUpdateInvoker invoker)
        {
            // Replaces the placeholder command. The new command has no predicate and so is
            // enabled, and raising the change lets bindings pick up the new instance.
            CommandUpdate = new MvxCommand(invoker.Update);
            RaisePropertyChanged(() => CommandUpdate);
        }

        // private

        private void Update(AppState state)
        {
            Message = state.Settings.TorneLio.Message;
            Available = state.Settings.AppUpdate.Available;
            Notes = state.Settings.AppUpdate.Notes;
            // A blank version is shown as a placeholder pattern rather than an empty label.
            if(String.IsNullOrEmpty(state.Settings.AppUpdate.Version.Trim()))
            {
               Version = "#.#.#";
            }
            else
            {
               Version = state.Settings.AppUpdate.Version;   
            }
            // The prefix is applied before the fields so that the comment is validated against the
            // current prefix.
            SetEntrypoint(state.Settings.TorneLio.MessagePrefix);

            // A field follows the store only where the store's value changed: an invalid value is
            // never written to the store, so it stays on screen when another field is dispatched.
            var previous = torneLioState;
            torneLioState = state.Settings.TorneLio;
            // Passes shouldDispatch false, because writing the store's own value back would
            // dispatch again and trigger another update.
            if (previous?.Forename != torneLioState.Forename) SetForename(torneLioState.Forename, false);
            if (previous?.Surname != torneLioState.Surname) SetSurname(torneLioState.Surname, false);
            if (previous?.Email != torneLioState.Email) SetEmail(torneLioState.Email, false);
            if (previous?.Comment != torneLioState.Comment) SetComment(torneLioState.Comment, false);

            // The screen state comes from the store alone, not from the local field values.
            var nextState = CalculateViewModelState(state);
            viewModelState.MoveToState(nextState, null, false);
        }

        /// <summary>
        /// The value is stored first, then checked, then the send command is re-evaluated, and only
        /// a valid value reaches the store. With a 70-character forename, ForenameValid becomes
        /// false, the field keeps the text, and the store keeps its previous forename.
        /// </summary>
        private void SetForename(string value, bool shouldDispatch = true)
        {
            // Trim leading & trailing whitespace
            var finalValue = value?.Trim();
            SetProperty(ref forename, finalValue);
            ForenameValid = ValidateForename(finalValue);
            CommandSend?.RaiseCanExecuteChanged();

            if (shouldDispatch && ForenameValid)
            {
                Dispatch(new TorneLioSetForename(finalValue));
            };
        }
        
        private static bool ValidateForename(string value)
        {
            // Null counts as length zero and passes; CanSend checks for emptiness separately.
            return (value?.Length ?? 0) <= kMaxForenameLength;
        }
        
        private void SetSurname(string value, bool shouldDispatch = true)
        {
            // Trim leading & trailing whitespace
            var finalValue = value?.Trim();
            SetProperty(ref surname, finalValue);
            SurnameValid = ValidateSurname(finalValue);
            CommandSend?.RaiseCanExecuteChanged();

            if (shouldDispatch && SurnameValid)
            {
                Dispatch(new TorneLioSetSurname(finalValue));
            }
        }
        
        private static bool ValidateSurname(string value)
        {
            return (value?.Length ?? 0) <= kMaxSurnameLength;
        }

        /// <summary>
        /// Unlike the names, an empty email counts as invalid. Clearing this field is therefore
        /// never written to the store, and the stored email stays as it was.
        /// </summary>
        private void SetEmail(string value, bool shouldDispatch = true)
        {
            // Trim leading & trailing whitespace
            var finalValue = value?.Trim();
            SetProperty(ref email, finalValue);
            EmailValid = ValidateEmail(finalValue);
            CommandSend?.RaiseCanExecuteChanged();
            if (shouldDispatch && EmailValid)
            {
                Dispatch(new TorneLioSetEmail(finalValue));
            }
        }

        private static bool ValidateEmail(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            if (value.Length > kMaxEmailLength) return false;
            return Regex.IsMatch(
                value,
                kEmailRegex,
                RegexOptions.IgnoreCase);
        }

        private void SetComment(string value, bool shouldDispatch = true)
        {
            // Trim leading & trailing whitespace
            var finalValue = value?.Trim();
            SetProperty(ref comment, finalValue);
            // Validity depends on the current prefix, because the prefix and a colon are sent in
            // front of the comment.
            CommentValid = ValidateComment(EntryPoint, finalValue);
            RaisePropertyChanged(nameof(CommentEmpty));
            CommandSend?.RaiseCanExecuteChanged();
            if (shouldDispatch && CommentValid)
            {
                Dispatch(new TorneLioSetComment(finalValue));
            }
        }

        /// <summary>
        /// Called from Update with the store's prefix, without dispatching. The comment is
        /// revalidated because a longer prefix leaves less room for it.
        /// </summary>
        private void SetEntrypoint(string value)
        {
            SetProperty(ref entryPoint, value);
            CommentValid = ValidateComment(value, Comment);
            CommandSend?.RaiseCanExecuteChanged();
        }

        private static bool ValidateComment(string entrypoint, string value)
        {
            var extraLength = 0;
            if (string.IsNullOrEmpty(entrypoint) == false)
            {
                // Adds one for the colon that CommandSend inserts. With a 10-character prefix the
                // comment may be at most 512 - 11 = 501 characters.
                extraLength = entrypoint.Length + 1;
            }

            return (value?.Length ?? 0) + extraLength <= kMaxCommentLength;
        }

        // Reset

        private void Reset()
        {
            Dispatch(new TorneLioReset());
        }

        private void Dispatch(IAction action)
        {
            store.Dispatch(action);
        }

        // New Report

        public IMvxCommand CommandNewReport { get; private set; }

        // State Calculation

        private ETorneLioState CalculateViewModelState(AppState state)
        {
            // An available update takes precedence over everything, then a send in progress, then
            // a recorded outcome; otherwise the form is in data entry. For example, InFlight true
            // together with an earlier Result true still gives SendingTicket.
            if (state.Settings.AppUpdate.Available)
            {
                return ETorneLioState.UpdateAvailable;
            }

            if (state.Settings.TorneLio.InFlight)
            {
                return ETorneLioState.SendingTicket;
            }

            if (state.Settings.TorneLio.Result)
            {
                if (state.Settings.TorneLio.Succeeded == false)
                {
                    return ETorneLioState.ResultFailure;
                }

                return ETorneLioState.ResultSuccess;
            }

            return ETorneLioState.GatherData;
        }

        private void DidMoveToState(ETorneLioState newState, string errorMessage)
        {
            // Only notifies bindings; the error message is ignored.
            RaisePropertyChanged(() => ViewModelState);
        }
        
        public IMvxCommand CommandEndReport { get; }

        private void PerformEndReport()
        {
            // The reset is dispatched before navigating, so the comment and outcome are cleared
            // whichever way the view is left.
            Reset();

            if (PresentedFromMainView)
            {
                NavigationService.NavigateRoot(SourceHandler);
            }
            else
            {
                NavigationService.NavigateBack(SourceHandler, RouteSegment);
            }
        }

        /// <summary>
        /// All lengths are checked on trimmed values. The comment limit also covers the prefix and
        /// the colon.
        /// </summary>
        internal const string kEmailRegex = ".+@.+\\..+";
        internal const uint kMaxCommentLength = 512;
        internal const uint kMaxEmailLength = 256;
        internal const uint kMaxForenameLength = 64;
        internal const uint kMaxSurnameLength = 64;

        private readonly IDisposable storeSubscription;
        private readonly ViewModelStateComponent<ETorneLioState> viewModelState;
        private ETicketType type;
        private string forename;
        private bool forenameValid;
        private string surname;
        private bool surnameValid;
        private string email;
        private bool emailValid;
        private string comment;
        private bool commentValid;
        private string entryPoint;
        private string message;
        private bool available;
        private string version;
        private IReadOnlyList<string> notes;
        /// <summary>
        /// The last contact state seen by Update. It is null until the first notification, so on
        /// that first notification each non-null field is synced.
        /// </summary>
        private TorneLioState torneLioState;
    }
}
