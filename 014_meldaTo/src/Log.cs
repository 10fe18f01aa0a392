/*
 * Entry point for writing log text. A root Log owns an AppenderHandler and writes straight to it.
 * With returns a new Log whose prepender wraps the current one and adds one key/value property.
 * Chained With calls therefore stack properties onto every message before it reaches the
 * appenders.
 */
using System.Collections.Generic;
using System.Linq;
using meldaTo.Prependers;
using meldaTo.Records;

namespace meldaTo
{
    public class Log : ILog
    {
        public Log()
        {
            iLock = new object();

            iAppendHandler = new AppenderHandler();
            iLogPrepender = iAppendHandler;
        }

        public Log(ILogAppender aLogAppender) : this()
        {
            iAppendHandler.Add(aLogAppender);
        }

        /// <summary>
        /// Used only by With. this() still creates a separate AppenderHandler for iAppendHandler,
        /// while Write goes through aLogPrepender.
        /// </summary>
        Log(ILogPrepender aLogPrepender) : this()
        {
            iLogPrepender = aLogPrepender;
        }

        public ILog With(string aKey, object aValue)
        {
            return new Log(new LogPropertyPrepender(iLogPrepender, aKey, aValue));
        }

        public void Write(string aValue)
        {
            lock (iLock)
            {
                // The message starts with an empty property list; each LogPropertyPrepender in the
                // chain adds its own property to it.
                iLogPrepender.Write(aValue, Enumerable.Empty<LogProperty>());
            }
        }

        public ILogPrepender LogPrepender
        {
            get
            {
                return iLogPrepender;
            }
        }

        public void AddAppender(ILogAppender aAppender)
        {
            lock (iLock)
            {
                iAppendHandler.Add(aAppender);
            }
        }

        public void RemoveAppender(ILogAppender aAppender)
        {
            lock (iLock)
            {
                iAppendHandler.Remove(aAppender);
            }
        }

        readonly object iLock;
        readonly ILogPrepender iLogPrepender;
        readonly AppenderHandler iAppendHandler;
    }
}
