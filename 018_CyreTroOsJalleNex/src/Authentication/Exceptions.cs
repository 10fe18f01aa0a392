using System;
using System.Net.Http;

namespace CyreTro.Os.JalleNex.Authentication
{
    // The account service refused the token (401 or 403), or there was no token to send.
    public class InvalidTokenException : Exception
    {
    }

    // The token lacks a scope this client needs.
    public class InvalidTokenScopesException : Exception
    {
    }

    // An account-service endpoint answered with a failure other than a refused token.
    public class EndpointException : Exception
    {
        public EndpointException(string message, HttpResponseMessage response)
            : base($"{message} ({(int)response.StatusCode} {response.ReasonPhrase})")
        {
            this.Response = response;
        }

        public HttpResponseMessage Response { get; }
    }
}
