// Stand-in of the vendor's ohAutoUpdate library: the interface and event arguments 005 uses.
using System;
using System.Collections.Generic;

namespace ohAutoUpdate.Interfaces
{
    public interface IAutoUpdate
    {
        event EventHandler<EventArgsUpdateAvailability> EventUpdateAvailabilityChanged;
    }

    public class UpdateInfo
    {
        public UpdateInfo(string aVersion, IReadOnlyList<string> aNotes)
        {
            Version = aVersion;
            Notes = aNotes;
        }

        public string Version { get; }
        public IReadOnlyList<string> Notes { get; }
    }

    public class EventArgsUpdateAvailability : EventArgs
    {
        public EventArgsUpdateAvailability(bool aIsAvailable, UpdateInfo aInfo)
        {
            IsAvailable = aIsAvailable;
            Info = aInfo;
        }

        public bool IsAvailable { get; }
        public UpdateInfo Info { get; }
    }
}
