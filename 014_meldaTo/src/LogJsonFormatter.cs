/*
 * Formats each record as one JSON object using Json.NET, built from the record's public
 * properties. A "," follows every object, and "[" and "]" are the header and footer.
 * LogAppender.LogText therefore yields a JSON array, so "{...},{...}," becomes "[{...},{...}]".
 */
using Newtonsoft.Json;

namespace meldaTo
{
    public class LogJsonFormatter : LogFormatter
    {
        public override string Header
        {
            get
            {
                return "[";
            }
        }

        public override string Footer
        {
            get
            {
                return "]";
            }
        }

        public override string LogRecordSeparator
        {
            get
            {
                return ",";
            }
        }

        public override string DoFormat(ILogRecord aLogRecord)
        {
            return JsonConvert.SerializeObject(aLogRecord);
        }
        public override string DoFormatParams(ILogRecordParams aLogRecordParams)
        {
            return JsonConvert.SerializeObject(aLogRecordParams);
        }
        public override string DoFormatException(ILogRecordException aLogRecordException)
        {
            return JsonConvert.SerializeObject(aLogRecordException);
        }
    }
}
