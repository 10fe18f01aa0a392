/*
 * Exception whose message is always "Rest Authentication Error"; it carries no inner exception.
 */
using System;

namespace CyreTro.MediaEndpoint.Support
{
    public class RestAuthenticationError : Exception
    {
        public RestAuthenticationError()
        {
        }

        public override string Message { get { return "Rest Authentication Error"; } }
    }
}
