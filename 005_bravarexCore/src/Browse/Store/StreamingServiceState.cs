/*
 * Immutable record of one streaming service's sign-in status, username, status message and
 * preferred login method, stored per service in BrowseState.
 */
using Newtonsoft.Json;
using StreamingService;
using bravarex.Core.Support.JsonConverters;

namespace bravarex.Core.Browse.Store
{
    public class StreamingServiceState
    {
        public StreamingServiceState(EStreamingServiceState serviceState, string username, string statusMessage, EPreferredLoginMethod preferredLoginMethod)
        {
            ServiceState = serviceState;
            Username = username;
            StatusMessage = statusMessage;
            PreferredLoginMethod = preferredLoginMethod;
        }


        /// <summary>
        /// Both text properties are written and read through the converter named here whenever
        /// Newtonsoft serializes this state, unlike the two enum properties.
        /// </summary>
        [JsonConverter(typeof(ObfuscateUsernameJsonConverter))]
        public string StatusMessage { get; }

        [JsonConverter(typeof(ObfuscateUsernameJsonConverter))]
        public string Username { get; }

        public EStreamingServiceState ServiceState { get; }

        public EPreferredLoginMethod PreferredLoginMethod { get; }
    }
}
