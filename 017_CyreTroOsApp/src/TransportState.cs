/*
 * Seven transport state names kept as string constants. They are plain text, so a state compared
 * with them by ordinary string equality must match this casing exactly.
 */
using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Constant definitions related to TransportState
    /// </summary>
    public class TransportState
    {
        public const String kPlaying = "Playing";
        public const String kStopped = "Stopped";
        public const String kPaused = "Paused";
        public const String kBuffering = "Buffering";
        public const String kWaiting = "Waiting";
        public const String kSuspended = "Suspended";
        public const String kUnknown = "Unknown";
    }
}
