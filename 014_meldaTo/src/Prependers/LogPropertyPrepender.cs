/*
 * Forms a chain of prependers, each holding one key/value pair and the next prepender. On Write it
 * puts its pair in front of the incoming properties and passes the call on. Only the message and
 * format-with-arguments overloads add the pair; the dictionary and exception overloads forward the
 * properties unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using meldaTo.Records;

namespace meldaTo.Prependers
{
    public class LogPropertyPrepender : ILogPrepender
    {
        public LogPropertyPrepender(ILogPrepender aLogPropertyPrepender, string aKey, object aValue)
        {
            iLogPropertyPrepender = aLogPropertyPrepender;
            iKey = aKey;
            iValue = aValue;
        }

        /// <summary>
        /// The iterator yields a new LogProperty each time the sequence is enumerated.
        /// </summary>
        IEnumerable<LogProperty> Get()
        {
            yield return new LogProperty() { Key = iKey, Value = iValue };
        }

        public void Write(string aMessage, IEnumerable<ILogProperty> aProperties)
        {
            // Each link passes its pair inward, so properties from the earliest With call come
            // first: With("a",1) then With("b",2) gives [a-1] [b-2].
            iLogPropertyPrepender.Write(aMessage, Get().Concat(aProperties));
        }

        public void Write(string aFormat, IEnumerable<ILogProperty> aProperties, params object[] aArgs)
        {
            iLogPropertyPrepender.Write(aFormat, Get().Concat(aProperties), aArgs);
        }

        public void Write(string aMessage, IDictionary<string, object> aParams, IEnumerable<ILogProperty> aProperties)
        {
            iLogPropertyPrepender.Write(aMessage, aParams, aProperties);
        }

        public void Write(string aMessage, Exception aException, IEnumerable<ILogProperty> aProperties)
        {
            iLogPropertyPrepender.Write(aMessage, aException, aProperties);
        }

        readonly ILogPrepender iLogPropertyPrepender;
        readonly string iKey;
        readonly object iValue;
    }
}
