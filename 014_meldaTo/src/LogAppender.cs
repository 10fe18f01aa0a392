/*
 * Base for all appenders. Each full Write overload checks for disposal and turns the message into
 * text with the current formatter, or keeps it raw if the formatter is null. It then counts the
 * entry and hands the text to the subclass's DoWrite. The short overloads fill in an empty
 * property list and forward to the full ones. LogText reads stored text back through GetLogText
 * and, with a formatter, wraps it in Header and Footer after trimming trailing separator
 * characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using meldaTo.Records;

namespace meldaTo
{
    public abstract class LogAppender : ILogAppender
    {
        public LogAppender()
        {
            // Plain text is the default; setting Format to null makes each Write pass the message
            // through unformatted.
            iLogFormatter = new LogTextFormatter();
        }

        public void Write(string aMessage)
        {
            Write(aMessage, Enumerable.Empty<ILogProperty>());
        }

        public void Write(string aMessage, IDictionary<string, object> aParams)
        {
            Write(aMessage, aParams, Enumerable.Empty<LogProperty>());
        }

        public void Write(string aMessage, Exception aException)
        {
            Write(aMessage, aException, Enumerable.Empty<ILogProperty>());
        }

        public void Write(string aFormat, params object[] aArg)
        {
            Write(aFormat, Enumerable.Empty<ILogProperty>(), aArg);
        }

        public void Write(string aMessage, IEnumerable<ILogProperty> aProperties)
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogAppender");
            }
            string format = aMessage;
            if (iLogFormatter != null)
            {
                format = iLogFormatter.Format(new LogRecord(aMessage, aProperties));
            }
            // The count goes up before DoWrite runs, so an entry that DoWrite drops or fails on is
            // still counted.
            iLogEntryCount++;
            DoWrite(format);
        }

        public void Write(string aFormat, IEnumerable<ILogProperty> aProperties, params object[] aArg)
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogAppender");
            }
            string format = aFormat;
            if (iLogFormatter != null)
            {
                // Arguments are substituted only when a formatter is set; with a null formatter
                // the raw format string is written with its placeholders, so "x={0}" stays
                // "x={0}".
                string aMessage = string.Format(aFormat, aArg);
                format = iLogFormatter.Format(new LogRecord(aMessage, aProperties));
            }
            iLogEntryCount++;
            DoWrite(format);
        }

        public void Write(string aMessage, IDictionary<string, object> aParams, IEnumerable<ILogProperty> aProperties)
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogAppender");
            }
            string format = aMessage;
            if (iLogFormatter != null)
            {
                format = iLogFormatter.FormatParams(new LogRecordParams(aMessage, aParams, aProperties));
            }
            iLogEntryCount++;
            DoWrite(format);
        }

        public void Write(string aMessage, Exception aException, IEnumerable<ILogProperty> aProperties)
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogAppender");
            }
            // Without a formatter only the exception's message is written and aMessage is dropped;
            // a null aException throws here.
            string format = aException.Message;
            if (iLogFormatter != null)
            {
                format = iLogFormatter.FormatException(new LogRecordException(aMessage, aException, aProperties));
            }
            iLogEntryCount++;
            DoWrite(format);
        }

        public ILogFormatter Format
        {
            get
            {
                if (iIsDisposed)
                {
                    throw new ObjectDisposedException("LogAppender");
                }
                return iLogFormatter;
            }
            set
            {
                if (iIsDisposed)
                {
                    throw new ObjectDisposedException("LogAppender");
                }
                iLogFormatter = value;
            }
        }

        public string LogText
        {
            get
            {
                if (iIsDisposed)
                {
                    throw new ObjectDisposedException("LogAppender");
                }

                if (iLogFormatter != null)
                {
                    // With LogJsonFormatter, stored text "{a},{b}," becomes "[{a},{b}]". TrimEnd
                    // removes any trailing run of the separator's characters, so with the text
                    // formatter the final line breaks are stripped and the empty header and footer
                    // add nothing.
                    return iLogFormatter.Header + GetLogText().TrimEnd(iLogFormatter.LogRecordSeparator.ToCharArray()) + iLogFormatter.Footer;
                }

                return GetLogText();
            }
        }

        public uint LogEntryCount
        {
            get
            {
                return iLogEntryCount;
            }
        }

        /// <summary>
        /// A second Dispose throws ObjectDisposedException instead of being ignored.
        /// </summary>
        public virtual void Dispose()
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogAppender");
            }
            iIsDisposed = true;
        }

        protected abstract void DoWrite(string aMessage);

        protected abstract string GetLogText();

        private ILogFormatter iLogFormatter;

        /// <summary>
        /// Protected so subclasses can check for disposal in their own members, as
        /// LogMemoryAppender.Clear does.
        /// </summary>
        protected bool iIsDisposed;

        protected uint iLogEntryCount;
    }
}
