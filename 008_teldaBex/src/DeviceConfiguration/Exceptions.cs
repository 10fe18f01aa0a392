/*
 * Defines three plain exception types, each offering a parameterless constructor and one that
 * passes a message to Exception, so callers can catch each failure kind separately.
 */
using System;

namespace teldaBex.DeviceConfiguration
{

    public class ProxyNotPresentException : Exception
    {
        public ProxyNotPresentException() { }

        public ProxyNotPresentException(string message) : base(message) { }
    }

    public class ValueUnchangedException : Exception
    {
        public ValueUnchangedException() { }

        public ValueUnchangedException(string message) : base(message) { }
    }

    public class InvalidValueException : Exception
    {
        public InvalidValueException() { }

        public InvalidValueException(string message) : base(message) { }
    }

}
