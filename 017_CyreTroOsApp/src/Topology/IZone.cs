namespace CyreTro.Os.App
{
    /// <summary>
    /// The sender side of a room's zone: the rooms listening to it.
    /// </summary>
    public interface IZoneSender
    {
        IStandardRoom Room { get; }
        IDevice Sender { get; }
        IWatchable<bool> HasListeners { get; }
        IWatchable<bool> CanAddListeners { get; }
        IWatchableOrdered<IStandardRoom> Listeners { get; }
    }

    /// <summary>
    /// The receiver side of a room's zone: the sender it listens to, if any.
    /// </summary>
    public interface IZoneReceiver
    {
        bool Enabled { get; }
        bool IsStatic { get; }
        IZoneSender ZoneSender { get; }
    }

    public interface IZone
    {
    }

    public interface IZoneMapping
    {
    }
}
