/*
 * An exception that carries an OAuth error code, its description and the raw response text. The
 * message shows only the first two. For example, "invalid_grant" and "expired" give "OAuthError:
 * invalid_grant.\nexpired.\n\n" followed by the pointer to FullResponse.
 */
using System;

namespace CyreTro.MediaEndpoint.Support
{
    public class OAuthResponseError : Exception
    {
        public OAuthResponseError(string error, string errorDescription, string fullResponse)
        {
            Error = error;
            ErrorDescription = errorDescription;
            FullResponse = fullResponse;
        }

        public string Error { get; }
        public string ErrorDescription { get; }

        public string FullResponse { get; }

        public override string Message
        {
            get
            {
                return $"OAuthError: {Error}.\n{ErrorDescription}.\n\nInspect exception for full response.";
            }
        }
    }
}
