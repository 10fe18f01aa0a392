/*
 * Two exceptions that hold the response of a concurrency violation. The generic form keeps the
 * same object twice, once untyped as Response and once typed as TypedResponse, and its message
 * names T.
 */
using System;

namespace CyreTro.MediaEndpoint.Support
{
    public class RestConcurrencyViolationError : Exception
    {
        public RestConcurrencyViolationError(IRestResponse response)
        {
            Response = response;
        }

        public IRestResponse Response { get; private set; }

        public override string Message {
            get
            {
                return "Concurrency Violation error occured with untyped IRestResponse";
            }
        }
    }

    public class RestConcurrencyViolationError<T> : RestConcurrencyViolationError
    {
        /// <summary>
        /// The same response instance is stored as both Response and TypedResponse.
        /// </summary>
        public RestConcurrencyViolationError(IRestResponse<T> response) : base(response)
        {
            TypedResponse = response;
        }

        public IRestResponse<T> TypedResponse { get; private set; }

        public override string Message
        {
            get
            {
                // For T = string, the message ends with "of type: System.String".
                return "Concurrency Violation error occured with IRestResponse of type: " + typeof(T).FullName;
            }
        }
    }
}
