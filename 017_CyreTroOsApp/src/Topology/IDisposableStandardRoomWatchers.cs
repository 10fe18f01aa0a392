/*
 * Pairs each standard room watcher interface with IDisposable, so a holder can use a watcher and
 * release it through one typed reference.
 */
using System;

namespace CyreTro.Os.App
{
    public interface IDisposableStandardRoomWatcherRoon : IStandardRoomWatcherRoon, IDisposable
    {
    }

    public interface IDisposableStandardRoomWatcherRadio : IStandardRoomWatcherRadio, IDisposable
    {
    }

    public interface IDisposableStandardRoomWatcherPins : IStandardRoomWatcherPins, IDisposable
    {
    }

    public interface IDisposableStandardRoomWatcherMusic : IStandardRoomWatcherMusic, IDisposable
    {
    }
}
