/*
 * Defines an exception type that carries no message or data of its own.
 */
using System;

namespace CyreTro.MediaEndpoint.Support
{
    public class LifPollerException : Exception
    {
        public LifPollerException()
        {
        }
    }
}
