using meldaTo;

namespace bravarex.Core.Support
{
    /// <summary>
    /// Two logs, to keep UPnP traffic apart from the rest.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// This logger should be used for Log messages that don't involve the sending/receiving of UPnP packets.  Most messages will use this.
        /// </summary>
        ILog AppLog { get; }

        /// <summary>
        /// This logger should be used for Log messages that do involve the sending/receiving of UPnP packets.  Most messages should use the AppLogger.
        /// </summary>
        ILog NetLog { get; }
    }
}
