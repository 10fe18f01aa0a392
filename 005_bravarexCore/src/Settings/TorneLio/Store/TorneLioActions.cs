/*
 * Defines the Redux actions for the contact form. There is one action per edited field, a send
 * action carrying a whole ticket, two outcome actions for the endpoint's result, an action that
 * sets the comment prefix, and a reset. The middleware reacts to the send action and dispatches
 * the outcome actions, and the reducer builds new state from these actions. Apart from the reset
 * action, whose values are constants, each action carries only the values given to its
 * constructor.
 */
using Linn.Ticketing;
using Linn.Ticketing.Interfaces;

using Redux;

namespace bravarex.Core.Settings.TorneLio.Store
{
    internal class TorneLioSetEmail : IAction
    {
        public TorneLioSetEmail(string email)
        {
            Email = email;
        }

        public string Email { get; private set; }
    }

    internal class TorneLioSetForename : IAction
    {
        public TorneLioSetForename(string forename)
        {
            Forename = forename;
        }

        public string Forename { get; private set; }
    }

    internal class TorneLioSetSurname : IAction
    {
        public TorneLioSetSurname(string surname)
        {
            Surname = surname;
        }

        public string Surname { get; private set; }
    }

    internal class TorneLioSetComment : IAction
    {
        public TorneLioSetComment(string comment)
        {
            Comment = comment;
        }

        public string Comment { get; set; }
    }


    // Reporting

    public class TorneLioSend : IAction
    {
        /// <summary>
        /// The middleware trims every string when it builds the ticket, so none of them may be
        /// null.
        /// </summary>
        public TorneLioSend(
            ETicketType type,
            string forename, 
            string surname,
            string email,
            string comment)
        {
            Type = type;
            Forename = forename;
            Surname = surname;
            Email = email;
            Comment = comment;
        }

        public ETicketType Type { get; private set; }

        public string Forename { get; private set; }

        public string Surname { get; private set; }

        public string Email { get; private set; }

        public string Comment { get; private set; }
    }

    /// <summary>
    /// Dispatched by the middleware when a submission succeeds. It carries the endpoint's result.
    /// </summary>
    internal class TorneLioAttachDsLog : IAction
    {
        public TorneLioAttachDsLog(ITicketSubmission result)
        {
            Result = result;
        }

        public ITicketSubmission Result { get; private set; }
    }

    /// <summary>
    /// Dispatched by the middleware when a submission fails, with a count of zero. The reducer
    /// copies the result's ticket id, message and success flag into state.
    /// </summary>
    internal class TorneLioResult : IAction
    {
        public TorneLioResult(ITicketSubmission result, uint dsCount)
        {
            Result = result;
            DsCount = dsCount;
        }

        public ITicketSubmission Result { get; private set; }
        public uint DsCount { get; private set; }
    }

    /// <summary>
    /// Sets the text the view model places before the comment as "prefix:comment" when sending. The
    /// prefix also counts against the comment length limit.
    /// </summary>
    internal class TorneLioSetMessagePrefix : IAction
    {
        public TorneLioSetMessagePrefix(string prefix)
        {
            Prefix = prefix;
        }

        public string Prefix { get; private set; }
    }

    /// <summary>
    /// Holds the cleared values the reducer writes on reset: an empty comment, ticket id and
    /// message, and every flag false. The reducer keeps the names, email and prefix from the
    /// current state.
    /// </summary>
    internal class TorneLioReset : IAction
    {
        public bool Result => false;

        public string TicketId => string.Empty;

        public string Message => string.Empty;

        public bool InFlight => false;

        public bool Succeeded => false;

        public string Comment => string.Empty;
    }
}
