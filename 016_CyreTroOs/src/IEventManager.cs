using System;

namespace CyreTro.Os
{
    /// <summary>
    /// Runs the event sessions on its own thread: Execute waits for the action, Schedule queues it.
    /// Endpoint is where the event server listens, null when it does not.
    /// </summary>
    public interface IEventManager
    {
        IPEndPointPortable Endpoint { get; }
        void Execute(Action aAction);
        void Schedule(Action aAction);
        IEventSession Create();
    }

    /// <summary>
    /// Publishes the sequence number of each changed id.
    /// </summary>
    public interface IEventSession : IDisposable
    {
        void Set(string aId, uint aSequence);
    }

    /// <summary>
    /// Calls a handler when the id it was added under changes.
    /// </summary>
    public interface IEventMonitor
    {
        void Add(string aId, Action<string, int> aHandler);
        void Remove(string aId);
    }

    /// <summary>
    /// An IP end point in a portable form; its text form is "address:port".
    /// </summary>
    public interface IPEndPointPortable
    {
    }
}
