/*
 * Signals missing content through an exception whose message always names HTTP status 404.
 */
using System;

namespace CyreTro.MediaEndpoint.Support
{
    public class NotFoundError : Exception
    {
        public NotFoundError()
        {
        }

        public override string Message => "Content not found (404)";
    }

}
