/*
 * Builds the contact form's next state from each recognised action, always as a new state object
 * so that a change can be detected by reference. Field actions replace one value. The send action
 * sets the in-flight flag, and the result action records the outcome and clears that flag. Reset
 * and startup clear the outcome but keep what the user entered. Whenever a new object results, the
 * email, names and comment are also copied into the injected fallback settings. An unrecognised
 * action returns the same object and writes nothing.
 */
using Core.Common.Redux;
using bravarex.Core.Settings.Store;
using Redux;

namespace bravarex.Core.Settings.TorneLio.Store
{
    public class TorneLioReducer
    {
        public TorneLioReducer(IApplicationSettings fallbackSettings)
        {
            this.fallbackSettings = fallbackSettings;
        }

        public TorneLioState Reduce(TorneLioState state, IAction action)
        {
            TorneLioState newState = state;

            if (action is PrepareForStartup prepareForStartupAction)
            {
                newState = PrepareForStartup(state, prepareForStartupAction);
            }
            else if (action is TorneLioSetEmail setEmailAction)
            {
                newState = SetEmail(state, setEmailAction);
            }
            else if (action is TorneLioSetForename setForename)
            {
                newState = SetForename(state, setForename);
            }
            else if (action is TorneLioSetSurname setSurname)
            {
                newState = SetSurname(state, setSurname);
            }
            else if (action is TorneLioSetComment setComment)
            {
                newState = SetComment(state, setComment);
            }
            else if (action is TorneLioSend sendAction)
            {
                newState = Send(state, sendAction);
            }
            else if (action is TorneLioResult resultAction)
            {
                newState = Result(state, resultAction);
            }
            else if (action is TorneLioSetMessagePrefix setMessagePrefix)
            {
                newState = SetMessagePrefix(state, setMessagePrefix);
            }
            else if (action is TorneLioReset resetAction)
            {
                newState = Reset(state, resetAction);
            }

            // This is a reference comparison, and TorneLioState does not override equality. Any
            // handled action therefore counts as a change, even one that sets a field to its
            // current value, and the settings are rewritten.
            if (newState != state)
            {
                UpdateSettings(newState);
            }

            return newState;
        }

        // Reducerlets

        private TorneLioState PrepareForStartup(TorneLioState state, PrepareForStartup action)
        {
            // On startup, a send left in flight and any earlier outcome are dropped so the form
            // begins in data entry. The user's email, names and comment survive, but the prefix is
            // cleared.
            return new TorneLioState(
                state.Email,
                state.Forename,
                state.Surname,
                state.Comment,
                false,
                false,
                false,
                string.Empty,
                string.Empty,
                string.Empty);
        }

        private TorneLioState SetEmail(TorneLioState state, TorneLioSetEmail action)
        {
            // Every reducerlet passes the ten constructor values in the same positional order.
            // Swapping two adjacent strings or booleans would still compile but would corrupt the
            // state.
            return new TorneLioState(
                action.Email,
                state.Forename,
                state.Surname,
                state.Comment,
                state.InFlight,
                state.Result,
                state.Succeeded,
                state.TicketId,
                state.Message,
                state.MessagePrefix);
        }

        private TorneLioState SetForename(TorneLioState state, TorneLioSetForename action)
        {
            return new TorneLioState(
                state.Email,
                action.Forename,
                state.Surname,
                state.Comment,
                state.InFlight,
                state.Result,
                state.Succeeded,
                state.TicketId,
                state.Message,
                state.MessagePrefix);
        }

        private TorneLioState SetSurname(TorneLioState state, TorneLioSetSurname action)
        {
            return new TorneLioState(
                state.Email,
                state.Forename,
                action.Surname,
                state.Comment,
                state.InFlight,
                state.Result,
                state.Succeeded,
                state.TicketId,
                state.Message,
                state.MessagePrefix);
        }

        private TorneLioState SetComment(TorneLioState state, TorneLioSetComment action)
        {
            return new TorneLioState(
                state.Email,
                state.Forename,
                state.Surname,
                action.Comment,
                state.InFlight,
                state.Result,
                state.Succeeded,
                state.TicketId,
                state.Message,
                state.MessagePrefix);
        }

        private TorneLioState Send(TorneLioState state, TorneLioSend a)
        {
            // Only the in-flight flag changes, and the ticket's contents are not stored. The
            // earlier outcome flags stay in place until the result arrives, but the view model
            // checks InFlight first, so they are hidden meanwhile.
            return new TorneLioState(
                state.Email,
                state.Forename,
                state.Surname,
                state.Comment,
                true,
                state.Result,
                state.Succeeded,
                state.TicketId,
                state.Message,
                state.MessagePrefix);
        }

        private TorneLioState Result(TorneLioState state, TorneLioResult action)
        {
            // A null or empty ticket id is stored as an empty string, so this field never holds
            // null after a result.
            string ticketId = string.IsNullOrEmpty(action.Result.TicketId) ? string.Empty : action.Result.TicketId;
            // Clears the in-flight flag, records that an outcome exists and clears the prefix. For
            // example, a failed submission gives InFlight false, Result true and Succeeded false,
            // which the view model shows as the failure state.
            return new TorneLioState(
                state.Email,
                state.Forename,
                state.Surname,
                state.Comment,
                false,
                action.Result != null,
                action.Result.Succeeded,
                ticketId,
                action.Result.Message,
                string.Empty);
        }

        private TorneLioState SetMessagePrefix(TorneLioState state, TorneLioSetMessagePrefix action)
        {
            return new TorneLioState(
                state.Email,
                state.Forename,
                state.Surname,
                state.Comment,
                state.InFlight,
                state.Result,
                state.Succeeded,
                state.TicketId,
                state.Message,
                action.Prefix);
        }

        private TorneLioState Reset(TorneLioState state, TorneLioReset action)
        {
            // Copies the action's constants: the comment, ticket id and message become empty and
            // all three flags become false. The email, names and prefix are kept, so a new report
            // starts with the same contact details.
            return new TorneLioState(
                state.Email,
                state.Forename,
                state.Surname,
                action.Comment,
                action.InFlight,
                action.Result,
                action.Succeeded,
                action.TicketId,
                action.Message,
                state.MessagePrefix);
        }

        // Fallback

        private void UpdateSettings(TorneLioState state)
        {
            // Only the user-entered fields are copied into the settings. The flags, outcome and
            // prefix exist in the store state alone.
            fallbackSettings.Email = state.Email;
            fallbackSettings.Forename = state.Forename;
            fallbackSettings.Surname = state.Surname;
            fallbackSettings.Comment = state.Comment;
        }

        private readonly IApplicationSettings fallbackSettings;
    }
}
