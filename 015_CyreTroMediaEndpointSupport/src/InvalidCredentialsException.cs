/*
 * Signals, through the login task, that password credentials are unavailable, disabled or empty.
 */
using System;

namespace CyreTro.MediaEndpoint.Support
{
    internal class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string aMessage)
            : base(aMessage)
        {
        }
    }
}
