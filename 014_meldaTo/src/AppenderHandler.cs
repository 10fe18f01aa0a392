/*
 * Fans each log call out to every registered appender that derives from LogAppender, under one
 * lock that also guards Add and Remove. Each of the four Write overloads passes its arguments
 * unchanged to the matching LogAppender overload. It drops any exception an appender throws, so
 * one failing appender does not stop the others from getting the entry. Log builds one of these as
 * the innermost target of its prepender chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace meldaTo
{
    public class AppenderHandler : ILogPrepender
    {
        public AppenderHandler()
        {
            // One lock serializes writes against Add and Remove, so the list is not changed while
            // a foreach is walking it.
            iLock = new object();
            iAppenderList = new List<ILogAppender>();
        }

        public void Write(string aMessage, IEnumerable<ILogProperty> aProperties)
        {
            lock (iLock)
            {
                // The loop visits only elements that are LogAppender; an ILogAppender of another type
                // is skipped rather than cast.
                foreach (LogAppender logAppender in iAppenderList.OfType<LogAppender>())
                {
                    // An exception from an appender, such as ObjectDisposedException from one
                    // already disposed, is caught and discarded, and the loop goes on to the next
                    // appender.
                    try
                    {
                        lock (iLock)
                        {
                            logAppender.Write(aMessage, aProperties);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public void Write(string aMessage, IEnumerable<ILogProperty> aProperties, params object[] aArgs)
        {
            lock (iLock)
            {
                foreach (LogAppender logAppender in iAppenderList.OfType<LogAppender>())
                {
                    try
                    {
                        lock (iLock)
                        {
                            logAppender.Write(aMessage, aProperties, aArgs);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The dictionary is forwarded as is; each appender's formatter decides how aParams are
        /// rendered.
        /// </summary>
        public void Write(string aMessage, IDictionary<string, object> aParams, IEnumerable<ILogProperty> aProperties)
        {
            lock (iLock)
            {
                foreach (LogAppender logAppender in iAppenderList.OfType<LogAppender>())
                {
                    try
                    {
                        lock (iLock)
                        {
                            logAppender.Write(aMessage, aParams, aProperties);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        public void Write(string aMessage, Exception aException, IEnumerable<ILogProperty> aProperties)
        {
            lock (iLock)
            {
                foreach (LogAppender logAppender in iAppenderList.OfType<LogAppender>())
                {
                    try
                    {
                        lock (iLock)
                        {
                            logAppender.Write(aMessage, aException, aProperties);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Duplicates are allowed: an appender added twice gets every entry twice, and Remove takes
        /// out only its first occurrence, as List&lt;T&gt;.Remove does.
        /// </summary>
        public void Add(ILogAppender aAppender)
        {
            lock (iLock)
            {
                iAppenderList.Add(aAppender);
            }
        }

        public void Remove(ILogAppender aAppender)
        {
            lock (iLock)
            {
                iAppenderList.Remove(aAppender);
            }
        }

        const string iLogErrorMessageFormat = "Log Error: {0}";

        readonly object iLock;
        /// <summary>
        /// Typed as ILogAppender, but the Write methods only reach entries that are LogAppender
        /// instances.
        /// </summary>
        readonly List<ILogAppender> iAppenderList;
    }
}
