/*
 * Extends the app update view model with a ticket flow. ViewModelState tracks the stage, while the
 * user picks an ETicketType and fills in name, email and comment fields before sending. Further
 * commands end the report or start a new one, and message texts cover the outcomes.
 */
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.AppUpdate.ViewModels;
using Linn.Ticketing;
using MvvmCross.Commands;

namespace bravarex.Core.Settings.TorneLio.ViewModels
{
    public interface ITorneLioViewModel : IBravarexViewModel, IAppUpdateViewModel
    {
        ETorneLioState ViewModelState { get; }

        ETicketType Type { get; set; }

        string TicketTypeText { get; }

        bool PresentedFromMainView { get; }

        string Forename{ get; set; }

        /// <summary>
        /// Forename, Surname, Email and Comment are each settable and each paired with a read-only
        /// Valid flag.
        /// </summary>
        bool ForenameValid { get; }

        string Surname{ get; set; }

        bool SurnameValid { get; }

        string Email{ get; set; }

        bool EmailValid { get; }

        string Comment { get; set; }

        bool CommentValid { get; }

        string EntryPoint { get; }

        IMvxCommand CommandSend { get; }

        IMvxCommand CommandEndReport { get; }

        IMvxCommand CommandNewReport { get; }

        string CommentHeaderText { get; }

        string Message { get; }

        string FailureMessage { get; }

        string SuccessMessage { get; }
    }
}
