/*
 * App lifecycle control (start, suspend, resume) plus logging and exception reporting.
 */
using System;

namespace bravarex.Core
{
    public interface IBravarex
    {
        void Resume();

        void Suspend();

        void Start();

        void Log(string message);

        void ReportException(Exception ex);
    }
}
