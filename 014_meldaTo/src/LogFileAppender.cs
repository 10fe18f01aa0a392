/*
 * Base for appenders that write through a TextWriter over a Stream that subclasses open.
 * Flush(true) hands flushing to a ModeratorWaitUntilQuiet built from aFlushThrottledTimeout.
 * Flush() flushes at once, and so does Flush(true) when the timeout is zero. Dispose stops the
 * moderator, flushes one last time, marks the appender disposed, then closes the writer and
 * stream.
 */
using System;
using System.IO;
using CyreTro.Os.App;
using CyreTro.Xen;

namespace meldaTo
{
    public abstract class LogFileAppender : LogAppender, ILogFileAppender
    {
        public LogFileAppender(IFileSystem aFileSystem, uint aFlushThrottledTimeout)
            : base()
        {
            iFileSystem = aFileSystem;
            // With a timeout of zero no moderator is created, so moderated flush requests fall
            // through to an immediate flush.
            if (aFlushThrottledTimeout > 0)
            {
                this.iFlushModerator = new ModeratorWaitUntilQuiet(aFlushThrottledTimeout, FlushTextWriter);
            }
        }

        internal event EventHandler<EventArgs> EventFlushed;

        internal void DisposeTextWriter()
        {
            lock (iLock)
            {
                try
                {
                    if (iTextWriter != null)
                    {
                        // The writer is disposed before the stream it wraps, and each field is
                        // cleared; an IOException from either is ignored.
                        iTextWriter.Dispose();
                        iTextWriter = null;
                    }
                    if (iStream != null)
                    {
                        iStream.Dispose();
                        iStream = null;
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        public override void Dispose()
        {
            lock (iLock)
            {
                // The moderator is disposed and cleared first, so no moderated flush can be
                // triggered after the final flush below.
                if (iFlushModerator != null)
                {
                    iFlushModerator.Dispose();
                    iFlushModerator = null;
                }
                // The final flush runs before base.Dispose sets the disposed flag; after that,
                // Flush throws ObjectDisposedException.
                FlushTextWriter();
                base.Dispose();
                DisposeTextWriter();
            }
        }

        public void Flush()
        {
            Flush(false);
        }

        protected virtual void Flush(bool aModerated)
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogFileAppender");
            }
            lock (iLock)
            {
                if (aModerated && iFlushModerator != null)
                {
                    iFlushModerator.Signal();
                }
                else
                {
                    FlushTextWriter();
                }
            }
        }

        void FlushTextWriter()
        {
            lock (iLock)
            {
                if (iTextWriter != null)
                {
                    try
                    {
                        // EventFlushed handlers run before the writer flushes, and they run while
                        // the shared lock is held.
                        if (EventFlushed != null)
                        {
                            EventFlushed(this, EventArgs.Empty);
                        }
                        iTextWriter.Flush();
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        protected Stream iStream;

        protected TextWriter iTextWriter;

        protected readonly IFileSystem iFileSystem;

        private IModerator iFlushModerator;

        /// <summary>
        /// Static, so every LogFileAppender instance and subclass shares this one lock, which
        /// serializes writes, flushes and reads across all file appenders.
        /// </summary>
        protected static object iLock = new object();
    }
}
