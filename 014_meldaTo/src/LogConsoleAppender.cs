/*
 * Appender that discards every formatted entry; reading LogText throws NotSupportedException.
 */
using System;

namespace meldaTo
{
    public class LogConsoleAppender : LogAppender
    {
        protected override void DoWrite(string aMessage)
        {
        }

        protected override string GetLogText()
        {
            throw new NotSupportedException();
        }
    }
}
