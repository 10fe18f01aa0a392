/*
 * Record carrying a dictionary of named values alongside the message and properties;
 * LogTextFormatter serializes that dictionary to JSON on its own line.
 */
using System.Collections.Generic;
using System.Linq;

namespace meldaTo.Records
{
    public class LogRecordParams : LogRecord, ILogRecordParams
    {
        public LogRecordParams(string aMessage, IDictionary<string, object> aParams)
            : this(aMessage, aParams, Enumerable.Empty<LogProperty>())
        {
        }

        public LogRecordParams(string aMessage, IDictionary<string, object> aParams, IEnumerable<ILogProperty> aProperties)
            : base(aMessage, aProperties)
        {
            // The dictionary reference is stored, so changes made to it before formatting show up
            // in the output.
            iParams = aParams;
        }

        public IDictionary<string, object> Params
        {
            get
            {
                return iParams;
            }
        }

        IDictionary<string, object> iParams;
    }
}
