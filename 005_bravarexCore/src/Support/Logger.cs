/*
 * Routes messages into two logs: an application log that writes to the console and a single file,
 * and a network log held in a size-bounded memory appender. Callers can add more appenders to
 * either log and read text back. Disposing closes only the file appender.
 */
using CyreTro.Xen;
using meldaTo;
using lorbeTor;

namespace bravarex.Core.Support;

public class Logger : ILogger, IDisposable
{
    private readonly Log appLogManager;
    private readonly Log netLogManager;

    private readonly ILogAppender consoleLog;
    private readonly ILogAppender memoryLog;
    private readonly LogFileAppender fileLog;

    private bool disposed;

    public Logger(IFileSystem fileSystem)
    {
        appLogManager = new Log();
        netLogManager = new Log();

        consoleLog = new LogConsoleAppender();
        appLogManager.AddAppender(consoleLog);

        fileLog = new LogSingleFileAppender(fileSystem, string.Empty, "UserLog.txt", 500);
        appLogManager.AddAppender(fileLog);

        memoryLog = new LogMemoryAppender(524288);
        netLogManager.AddAppender(memoryLog);
    }

    public void AddAppender(ILogAppender aAppender)
    {
        appLogManager.AddAppender(aAppender);
    }

    public void AddNetLogAppender(ILogAppender aAppender)
    {
        netLogManager.AddAppender(aAppender);
    }

    /// <summary>
    /// Reads only the built-in memory appender, so appenders added through AddNetLogAppender never
    /// contribute here.
    /// </summary>
    public string NetLogText => memoryLog.LogText;

    /// <summary>
    /// Comes from the file appender, not the console.
    /// </summary>
    public string AppLogText => fileLog.LogText;

    public ILog AppLog => appLogManager;

    public ILog NetLog => netLogManager;

    public void FlushFileAppenders()
    {
        fileLog.Flush();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls do nothing.
        if (disposing && !disposed)
        {
            disposed = true;
            fileLog.Dispose();
        }
    }
}
