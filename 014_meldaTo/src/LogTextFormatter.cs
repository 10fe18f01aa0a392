/*
 * Formats records as plain text with no header or footer, each entry ending in
 * Environment.NewLine. A plain record becomes one line with the creation time, the properties as
 * "[key-value]" groups, then the message. Parameter and exception records put the time and message
 * on one line, and the JSON-serialized dictionary or the exception text on the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace meldaTo
{
    public class LogTextFormatter : LogFormatter
    {
        public override string Header
        {
            get
            {
                return string.Empty;
            }
        }

        public override string Footer
        {
            get
            {
                return string.Empty;
            }
        }

        public override string LogRecordSeparator
        {
            get
            {
                return Environment.NewLine;
            }
        }

        public override string DoFormat(ILogRecord aLogRecord)
        {
            var propertiesText = DoFormatProperties(aLogRecord.Properties);
            // With CreatedAt "t", properties user=5 and id=a and message "hi", the result is
            // "t:[user-5] [id-a] hi"; with no properties it is "t: hi".
            return string.Format("{0}:{1} {2}", aLogRecord.CreatedAt, propertiesText, aLogRecord.Message);
        }
        public override string DoFormatParams(ILogRecordParams aLogRecordParams)
        {
            string paramsText = string.Empty;
            // A null dictionary leaves the second line empty.
            if (aLogRecordParams.Params != null)
            {
                paramsText = JsonConvert.SerializeObject(aLogRecordParams.Params);
            }
            return string.Format("{0}: {1}{2}{3}", aLogRecordParams.CreatedAt, aLogRecordParams.Message, Environment.NewLine, paramsText, Environment.NewLine);
        }
        public override string DoFormatException(ILogRecordException aLogRecordException)
        {
            if (aLogRecordException.Exception != null)
            {
                return string.Format("{0}: {1}{2}{3}", aLogRecordException.CreatedAt, aLogRecordException.Message, Environment.NewLine, aLogRecordException.Exception);
            }
            // A null exception yields an empty string, so that entry writes only the separator.
            return string.Empty;
        }

        string DoFormatProperties(IEnumerable<ILogProperty> properties)
        {
            if (properties != null && properties.Any())
            {
                // Each property becomes "[Key-Value]", and string.Format shows a null Value as
                // empty text.
                var formattedProperties = properties.Select(p => string.Format("[{0}-{1}]", p.Key, p.Value));
                return string.Join(" ", formattedProperties);
            }
            return string.Empty;
        }
    }
}
