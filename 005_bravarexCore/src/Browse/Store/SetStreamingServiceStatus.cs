/*
 * Redux action reporting a streaming service's state, signed-in username, status message and
 * preferred login method for a service id. Both Username and StatusMessage are written to JSON
 * through the username converter rather than as plain strings.
 */
using Newtonsoft.Json;
using Redux;
using bravarex.Core.Support.JsonConverters;
using StreamingService;

namespace bravarex.Core.Browse.Store
{
	class SetStreamingServiceStatus : IAction
	{
		public SetStreamingServiceStatus(string serviceId, EStreamingServiceState serviceState, string username, string statusMessage, EPreferredLoginMethod preferredLoginMethod)
		{
			ServiceId = serviceId;
			ServiceState = serviceState;
			Username = username;
			StatusMessage = statusMessage;
			PreferredLoginMethod = preferredLoginMethod;
		}

		public string ServiceId { get; }

		/// <summary>
		/// The status message uses the same converter as Username, so it is treated like a username
		/// when serialised.
		/// </summary>
		[JsonConverter(typeof(ObfuscateUsernameJsonConverter))]
		public string StatusMessage { get; }

		[JsonConverter(typeof(ObfuscateUsernameJsonConverter))]
		public string Username { get; }

		public EStreamingServiceState ServiceState { get; }

		public EPreferredLoginMethod PreferredLoginMethod { get; }
	}
}
