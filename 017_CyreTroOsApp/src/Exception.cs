/*
 * Exception types for service lookups. ServiceNotFoundException offers the three usual
 * constructors, while ServiceException wraps an inner exception under the fixed message
 * "ServiceException".
 */
using System;

namespace CyreTro.Os.App
{
    public class ServiceNotFoundException : Exception
    {
        public ServiceNotFoundException()
            : base()
        {
        }

        public ServiceNotFoundException(String aMessage)
            : base(aMessage)
        {
        }

        public ServiceNotFoundException(String aMessage, Exception aInnerException)
            : base(aMessage, aInnerException)
        {
        }
    }

    public class ServiceException : Exception
    {
        public ServiceException(Exception e)
            : base("ServiceException", e)
        {

        }
    }
}
