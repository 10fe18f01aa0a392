/*
 * Keeps formatted entries in an in-memory StringBuilder, optionally capped at the last aMaxSize
 * characters. Clear empties the text and resets the entry count.
 */
using System;
using System.Text;

namespace meldaTo
{
    public class LogMemoryAppender : LogAppender
    {
        public LogMemoryAppender()
        {
            iLogText = new StringBuilder();
        }

        public LogMemoryAppender(int aMaxSize)
            : this()
        {
            if (aMaxSize <= 0)
            {
                throw new Exception("Max Size Argument is less than 1");
            }
            this.iMaxSize = aMaxSize;
        }

        protected override void DoWrite(string aMessage)
        {
            lock (iLock)
            {
                iLogText.Append(aMessage);
                // Once the length reaches the cap, the oldest characters are removed so that
                // exactly iMaxSize remain; with cap 10 and length 14, the first 4 go. The cut can
                // fall inside an entry. An iMaxSize of 0, set by the default constructor, means no
                // cap.
                if (this.iMaxSize > 0 && (iLogText.Length >= this.iMaxSize))
                {
                    iLogText.Remove(0, this.iLogText.Length - this.iMaxSize);
                }
            }
        }

        public void Clear()
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogMemoryAppender");
            }
            lock (iLock)
            {
                iLogText.Clear();
                iLogEntryCount = 0;
            }
        }

        protected override string GetLogText()
        {
            lock (iLock)
            {
                return iLogText.ToString();
            }
        }

        private StringBuilder iLogText;

        private int iMaxSize;

        /// <summary>
        /// Static, so all LogMemoryAppender instances share this lock.
        /// </summary>
        private static object iLock = new object();
    }
}
