/*
 * Extension overloads forward log messages to the log's LogPrepender with an empty property
 * sequence. The format overload passes that empty sequence before its arguments, while the
 * dictionary and exception overloads pass it last.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace meldaTo
{
    public static class LogExtensions
    {
        public static void Write(this ILog aLog, String aFormat, params Object[] aArgs)
        {
            aLog.LogPrepender.Write(aFormat, Enumerable.Empty<ILogProperty>(), aArgs);
        }

        public static void Write(this ILog aLog, String aValue, IDictionary<String, Object> aParams)
        {
            aLog.LogPrepender.Write(aValue, aParams, Enumerable.Empty<ILogProperty>());
        }

        public static void Write(this ILog aLog, String aValue, Exception aException)
        {
            aLog.LogPrepender.Write(aValue, aException, Enumerable.Empty<ILogProperty>());
        }
    }
}
