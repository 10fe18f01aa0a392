/*
 * Record that adds the exception being logged to the message, time and properties; formatters read
 * it through ILogRecordException.
 */
using System;
using System.Collections.Generic;

namespace meldaTo.Records
{
    public class LogRecordException : LogRecord, ILogRecordException
    {
        public LogRecordException(string aMessage, Exception aException, IEnumerable<ILogProperty> aProperties)
            : base(aMessage, aProperties)
        {
            // Stored as given; with a null exception, LogTextFormatter produces an empty entry.
            iException = aException;
        }

        public LogRecordException(string aMessage, Exception aException)
            : this(aMessage, aException, System.Linq.Enumerable.Empty<ILogProperty>())
        {
        }

        public Exception Exception
        {
            get
            {
                return iException;
            }
        }

        Exception iException;
    }
}
