/*
 * Declares the logging contracts. ILog writes a message, and With returns a log that also carries
 * an extra key and value, as in log.With(class, method).Write(text). Prependers write messages
 * with properties, params or an exception. Formatters turn records into text with a header, a
 * footer and a separator between records, and appenders expose the text gathered so far.
 */
using System;
using System.Collections.Generic;

namespace meldaTo
{
    public interface ILog
    {
        void Write(string aValue);
        /// <summary>
        /// Returns an ILog, so With calls can be chained before a final Write.
        /// </summary>
        ILog With(string aKey, object aValue);
        ILogPrepender LogPrepender { get; }
    }

    public interface ILogPrepender
    {
        void Write(string aMessage, IEnumerable<ILogProperty> aProperties);
        void Write(string aFormat, IEnumerable<ILogProperty> aProperties, params object[] aArgs);
        void Write(string aMessage, IDictionary<string, object> aParams, IEnumerable<ILogProperty> aProperties);
        /// <summary>
        /// The exception overload keeps the exception apart from the message text, for the
        /// formatter's FormatException.
        /// </summary>
        void Write(string aMessage, Exception aException, IEnumerable<ILogProperty> aProperties);
    }

    public interface ILogAppender : IDisposable
    {
        string LogText { get; }
    }

    public interface ILogFileAppender : ILogAppender
    {
        void Flush();
    }

    public interface ILogFormatter
    {
        string Header { get; }
        string Footer { get; }
        string LogRecordSeparator { get; }
        string Format(ILogRecord aLogRecord);
        string FormatParams(ILogRecordParams aLogRecordParams);
        string FormatException(ILogRecordException aLogRecordException);
    }

    public interface ILogProperty
    {
        string Key { get; }
        object Value { get; }
    }

    public interface ILogRecord
    {
        string CreatedAt { get; }
        string Message { get; }
        IEnumerable<ILogProperty> Properties { get; }
    }

    /// <summary>
    /// Params and exception records extend the plain record, so a formatter can handle each of the
    /// three kinds separately.
    /// </summary>
    public interface ILogRecordParams : ILogRecord
    {
        IDictionary<string, object> Params { get; }
    }

    public interface ILogRecordException : ILogRecord
    {
        Exception Exception { get; }
    }
}
