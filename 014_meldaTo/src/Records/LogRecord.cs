/*
 * Holds the data of one log entry: the creation time as a string, the message and the properties.
 * Formatters read it, and Json.NET serializes it through its public properties. The settable
 * properties and the parameterless constructor also allow it to be filled in after construction.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace meldaTo.Records
{
	/// <summary>
	/// Heirarchal data structure for logging
	/// </summary>
	/// <seealso cref="meldaTo.Records.ILogRecord" />
	public class LogRecord : ILogRecord
    {
        string iCreatedAt;
        string iMessage;
        IEnumerable<ILogProperty> iProperties;

        public LogRecord()
        {
        }

        public LogRecord(string aMessage)
        {
            // The time is taken at construction with DateTime.Now in the current culture's default
            // format, so it shows when the record was made.
            iCreatedAt = DateTime.Now.ToString();
            iMessage = aMessage;
            iProperties = Enumerable.Empty<ILogProperty>();
        }

        public LogRecord(string aMessage, IEnumerable<ILogProperty> aProperties)
            : this(aMessage)
        {
            // aProperties replaces the empty list set by the chained constructor; a null argument
            // is stored as null.
            iProperties = aProperties;
        }

        public string CreatedAt
        {
            get
            {
                return iCreatedAt;
            }
            set
            {
                iCreatedAt = value;
            }
        }

        public string Message
        {
            get
            {
                return iMessage;
            }
            set
            {
                iMessage = value;
            }
        }

        public IEnumerable<ILogProperty> Properties
        {
            get
            {
                return iProperties;
            }
            set
            {
                iProperties = value;
            }
        }
    }
}
