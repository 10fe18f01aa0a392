using meldaTo;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace meldaTo.Appenders
{
    /// <summary>
    /// Log appender that writes logs to rolling files
    /// Log files retain for maxFileCount days and older files are removed at flush.
    /// Double buffering is used to buffer writes to file while doing file writes
    /// </summary>
    public class LogRollingFileAppender : LogAppender, ILogFileAppender
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogRollingFileAppender"/> class.
        /// </summary>
        /// <param name="logDirectory">Directory where the log files are written</param>
        /// <param name="flushTimeout">Flush is triggered when the timeout is reached after last flush</param>
        /// <param name="maxBufferSizeBytes">Log flush is triggered when the size of buffer exceeds maximum buffer size</param>
        /// <param name="maxFileCount">Each file is written with current date. Files older than current date minus maxFileCount (in days) are deleted</param>
        public LogRollingFileAppender(string logDirectory, TimeSpan flushTimeout, long maxBufferSizeBytes, int maxFileCount)
        {
            this.logDirectory = logDirectory;
            this.flushTimeout = flushTimeout;
            this.maxBufferSizeBytes = maxBufferSizeBytes;
            this.maxFileCount = maxFileCount;
            lockObj = new object();
            this.buffer = new StringBuilder();
            this.bufferSizeBytes = 0;
            this.lastFlush = DateTime.Now;
            // The timer checks regularly so buffered text is written even when no new messages
            // arrive.
            this.flushTimer = new Timer((_) => {
                TriggerFlushIfRequired();
            });

            flushTimer.Change(flushTimeout, flushTimeout);
        }

        /// <summary>
        /// Flush period.
        /// Flushed are issued when this period is lapsed after last flush or when the buffer is full
        /// </summary>
        /// <value>Timeout required between consecutive flushes</value>
        /// <example>
        /// <code lang="C#">
        /// logger.FlushTimeout = TimeSpan.FromSeconds(10);
        /// </code>
        /// </example>
        public TimeSpan FlushTimeout
        {
            get
            {
                lock (lockObj)
                {
                    return flushTimeout;
                }
            }
            set
            {
                lock (lockObj)
                {
                    flushTimeout = value;
                    flushTimer.Change(flushTimeout, flushTimeout);
                }
                TriggerFlushIfRequired();
            }
        }

        /// <summary>
        /// Maximum size of buffer in bytes. Flushes are issued when the buffer is full.
        /// </summary>
        public long MaxBufferSizeBytes {
            get
            {
                lock(lockObj)
                {
                    return maxBufferSizeBytes;
                }
            }
            set
            {
                lock(lockObj)
                {
                    maxBufferSizeBytes = value;
                }
                TriggerFlushIfRequired();
            }
        }

        private string GetFileName(DateTime dateTime)
        {
            // Month and Day are formatted with minimum of 2 digits.
            // eg. January's value is "01" instead of "1"
            return string.Format("{0:D2}-{1:D2}-{2:D2}", dateTime.Year, dateTime.Month, dateTime.Day);
        }

        protected override void DoWrite(string aMessage)
        {
            lock(lockObj)
            {
                buffer.AppendLine(aMessage);
                // Counts UTF-8 bytes of the message only; the newline AppendLine adds is not
                // counted.
                bufferSizeBytes += Encoding.UTF8.GetByteCount(aMessage);
            }
            TriggerFlushIfRequired();
        }

        bool ShouldFlush
        {
            get
            {
                lock (lockObj)
                {
                    // Flushes when the buffer is full, the day has changed or the timeout has
                    // passed, but only if there is data, the appender is not disposed and no flush
                    // is already running.
                    return
                        (
                            (bufferSizeBytes >= maxBufferSizeBytes) ||  // buffer is full
                            (DateTime.Now.Date != lastFlush.Date) || // day changed
                            (lastFlush.Add(flushTimeout) <= DateTime.Now) // time since last flush lapsed
                        ) &&
                        bufferSizeBytes > 0 && // buffer is not empty
                        !disposed && // log appender is not disposed
                        flushTask == null; // none of the threads is flushing
                }
            }
        }

        private void TriggerFlushIfRequired()
        {
            if (ShouldFlush)
            {
                Flush();
            }
        }

        /// <summary>
        /// Triggers flushing the buffer to file if log appender is not disposed and flush operation is not underway.
        /// </summary>
        public void Flush()
        {
            FlushTask();
        }

        protected override string GetLogText()
        {
            string currentLog;
            lock(lockObj)
            {
                // Joining a single StringBuilder returns its text alone, so the separator has no
                // effect.
                currentLog = string.Join(Environment.NewLine, buffer);
            }

            try
            {
                string filePath = Path.Combine(logDirectory, GetFileName(DateTime.Now));
                if(File.Exists(filePath))
                {
                    var fileLog = File.ReadAllText(filePath);
                    // The buffer is appended after the file text, so the result matches what the
                    // file will hold after the next flush.
                    return fileLog + currentLog;
                }
            } catch {}

            return currentLog;
        }
        /// <summary>
        /// Triggers flushing operation and returns a task that can be awaited to wait for the operation to complete.
        /// Prunes older log files as well.
        /// If flush operation file writes fails, flush is reverted and returns error out
        /// </summary>
        public Task FlushTask()
        {
            lock(lockObj)
            {
                if(disposed)
                {
                    return Task.CompletedTask;
                }

                // Callers arriving while a flush runs receive that same task instead of starting a
                // second one.
                if(flushTask == null)
                {
                    flushTask = Task.Run(() =>
                    {
                        long bytesWritten;
                        StringBuilder currentBuffer;
                        // Read outside the lock; used to restore the previous flush time if the
                        // write fails.
                        DateTime revertLastFlush = lastFlush;
                        lock(lockObj)
                        {
                            // The buffers are swapped so logging continues into a new buffer while
                            // the file write happens.
                            currentBuffer = buffer;
                            buffer = new StringBuilder();

                            bytesWritten = bufferSizeBytes;
                            bufferSizeBytes = 0;

                            lastFlush = DateTime.Now;
                        }
                        try
                        {
                            // The file name is taken at write time, so text buffered before
                            // midnight lands in the new day's file.
                            string filePath = Path.Combine(logDirectory, GetFileName(DateTime.Now));
                            if(!Directory.Exists(logDirectory))
                            {
                                Directory.CreateDirectory(logDirectory);
                            }
                            
                            File.AppendAllText(filePath, currentBuffer.ToString());
                        } 
                        catch
                        {
                            lock(lockObj)
                            {
                                // revert back to previous state
                                var newBuffer = buffer;
                                // On failure, unwritten text goes back in front of anything logged
                                // during the attempt, keeping order and byte counts.
                                buffer = currentBuffer;
                                buffer.Append(newBuffer.ToString());
                                bufferSizeBytes += bytesWritten;
                                lastFlush = revertLastFlush;
                            }
                            // rethrow exception
                            throw;
                        }
                        finally
                        {
                            // Prune failures are swallowed so flushTask is always cleared;
                            // otherwise no later flush could start.
                            try
                            {
                                Prune();
                            }
                            catch
                            {}
                            lock(lockObj)
                            {
                                flushTask = null;
                            }
                        }
                    });
                }

                return flushTask;
            }
        }

        private void Prune()
        {
            var filePaths = Directory.GetFiles(logDirectory);
            foreach(var filePath in filePaths)
            {
                var fileName = Path.GetFileName(filePath);

                DateTime logDate;
                // Only files named like dates parse; other files in the folder are left alone.
                if(DateTime.TryParse(fileName + " 00:00:00", out logDate))
                {
                    // Age is measured from midnight of the file's date; e.g. with maxFileCount 3,
                    // a file dated four or more days back is deleted.
                    if (DateTime.Now - logDate > new TimeSpan(maxFileCount,0,0,0))
                    {
                        File.Delete(filePath);
                    }
                }
            }
        }

        public override void Dispose()
        {
            // Write out the remaining buffer; a running flush is awaited first, then the rest is written.
            try
            {
                FlushTask().Wait();
                FlushTask().Wait();
            }
            catch
            {}

            // Signal any outstanding work to exit
            lock(lockObj)
            {
                // Setting the flag stops new flushes.
                disposed = true;
            }
        
            flushTimer.Dispose();

            base.Dispose();
        }
        const int kMaxFlushRetries = 5; 
        private readonly string logDirectory;
        private long maxBufferSizeBytes;
        private TimeSpan flushTimeout;
        private int maxFileCount;
        private readonly object lockObj;
        private readonly Timer flushTimer;

        /// <summary>
        /// Double buffering to decouple logging and file/io system
        /// </summary>
        private StringBuilder buffer;
        private Task flushTask;
        private long bufferSizeBytes;
        private DateTime lastFlush;
        private bool disposed;
        
    }
}
