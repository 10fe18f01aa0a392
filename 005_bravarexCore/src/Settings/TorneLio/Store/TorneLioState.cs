/*
 * An immutable snapshot of the contact form: the user's entries, the in-flight and outcome flags,
 * the endpoint's ticket id and message, and the prefix placed before the comment. The reducer
 * replaces the whole object on every change. Json.NET builds it through the annotated constructor,
 * whose parameter names match the properties except for the one mapped explicitly.
 */
using Newtonsoft.Json;

namespace bravarex.Core.Settings.TorneLio.Store
{
    public class TorneLioState
    {
        /// <summary>
        /// In the default state every string is empty and every flag is false. The view model reads
        /// this as data entry unless an app update is available.
        /// </summary>
        public TorneLioState()
        {
            Email = string.Empty;
            Forename = string.Empty;
            Surname = string.Empty;
            Comment = string.Empty;
            InFlight = false;
            Result = false;
            Succeeded = false;
            TicketId = string.Empty;
            Message = string.Empty;
            MessagePrefix = string.Empty;
        }

        /// <summary>
        /// Json.NET matches constructor parameters to properties by name, so the parameter success
        /// is mapped to the property Succeeded explicitly.
        /// </summary>
        [JsonConstructor]
        public TorneLioState(
            string email,
            string forename,
            string surname,
            string comment,
            bool inFlight,
            bool result,
            [JsonProperty("Succeeded")] bool success,
            string ticketId,
            string message,
            string messagePrefix)
        {
            Email = email;
            Forename = forename;
            Surname = surname;
            Comment = comment;
            InFlight = inFlight;
            Result = result;
            Succeeded = success;
            TicketId = ticketId;
            Message = message;
            MessagePrefix = messagePrefix;
        }

        public string Email { get; private set; }

        public string Forename { get; private set; }

        public string Surname { get; private set; }

        public string Comment { get; private set; }

        public bool InFlight { get; private set; }

        /// <summary>
        /// True once an outcome has been recorded. Succeeded is consulted only when this is true.
        /// </summary>
        public bool Result { get; private set; }

        public bool Succeeded { get; private set; }

        public string TicketId { get; private set; }

        public string Message { get; private set; }

        public string MessagePrefix { get; private set; }
    }
}
