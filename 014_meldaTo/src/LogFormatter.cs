/*
 * Base for formatters. Each public Format method calls the matching abstract DoFormat variant and
 * appends LogRecordSeparator, so every entry ends with the separator that LogAppender.LogText
 * later trims from the end. The internal constructor allows subclasses only inside this assembly.
 */
using System;

namespace meldaTo
{
    public abstract class LogFormatter : ILogFormatter
    {
        public abstract string Header { get; }

        public abstract string Footer { get; }

        public abstract string LogRecordSeparator { get; }

        public string Format(ILogRecord aLogRecord)
        {
            return DoFormat(aLogRecord) + LogRecordSeparator;
        }
        public string FormatParams(ILogRecordParams aLogRecordParams)
        {
            return DoFormatParams(aLogRecordParams) + LogRecordSeparator;
        }
        public string FormatException(ILogRecordException aLogRecordException)
        {
            return DoFormatException(aLogRecordException) + LogRecordSeparator;
        }

        public abstract string DoFormat(ILogRecord aLogRecord);
        public abstract string DoFormatParams(ILogRecordParams aLogRecordParams);
        public abstract string DoFormatException(ILogRecordException aLogRecordException);
        internal LogFormatter()
        {

        }
    }
}
