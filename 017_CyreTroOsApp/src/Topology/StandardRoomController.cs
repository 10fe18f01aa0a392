/*
 * Turns a room's current source into control. Each time the room's Source changes, it disposes the
 * old pair of controllers and creates a transport controller and a source controller for the new
 * source. Both controllers write into two state objects that are built once and kept for the life
 * of this class, and those state objects back every watchable the class exposes. The two state
 * classes below build their watchables on the room's network thread, start each at its stopped,
 * no-control value and dispose them together.
 */
using System;

using meldaTo;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Controls a room's current source: for each source the room selects it creates the transport
    /// controller (the group's transport service when the group has one) and the source controller,
    /// and publishes the state they write. Create and dispose it on the network thread.
    /// </summary>
    public class StandardRoomController : IStandardRoomController, IWatcher<ITopologySource>
    {
        private readonly IStandardRoom iRoom;
        private readonly ILog iLog;
        /// <summary>
        /// Shared by every transport and source controller created here, so a watcher of the
        /// exposed properties keeps its subscription across source changes.
        /// </summary>
        private readonly WatchableTransportState iTransportState;
        private readonly WatchableSourceState iSourceState;
        /// <summary>
        /// Null until the first ItemOpen and again after ItemClose; replaced on each ItemUpdate.
        /// </summary>
        private ITransportController iTransportController;
        private ISourceController iSourceController;

        public StandardRoomController(IStandardRoom aRoom, ILog aLog)
        {
            iRoom = aRoom;
            iLog = aLog;
            // Built on the room's network thread, so their watchables report there.
            iTransportState = new WatchableTransportState(aRoom.Network);
            iSourceState = new WatchableSourceState(aRoom.Network);
            // Registered after both states exist, so a source callback arriving from here on finds
            // them ready for CreateControllers.
            iRoom.Source.AddWatcher(this);
        }

        public void Dispose()
        {
            // The watcher is removed through the network thread's Execute before the states the
            // controllers write into are disposed.
            iRoom.Network.Execute(() => iRoom.Source.RemoveWatcher(this));
            iTransportState.Dispose();
            iSourceState.Dispose();
        }

        public IWatchable<EStandby> Standby => iRoom.Standby;
        /// <summary>
        /// HasSourceControl and CanStop both read HasTransportControl, so a room offers stop
        /// exactly when a transport controller has taken control.
        /// </summary>
        public IWatchable<bool> HasSourceControl => iTransportState.HasTransportControl;
        public IWatchable<string> TransportState => iTransportState.TransportState;
        public IWatchable<bool> CanPause => iTransportState.CanPause;
        public IWatchable<bool> CanSeek => iTransportState.CanSeek;
        public IWatchable<bool> CanStop => iTransportState.HasTransportControl;
        public IWatchable<bool> CanNext => iTransportState.CanNext;
        public IWatchable<bool> CanPrev => iTransportState.CanPrev;
        public IWatchable<bool> HasPlayMode => iTransportState.HasPlayMode;
        public IWatchable<bool> Shuffle => iTransportState.Shuffle;
        public IWatchable<bool> Repeat => iTransportState.Repeat;
        public IWatchable<bool> HasInfoNext => iSourceState.HasInfoNext;
        public IWatchable<IInfoMetadata> InfoNext => iSourceState.InfoNext;

        // ITransportController: the source controller hands each command to the transport controller.

        public void Play() => iSourceController.Play();
        public void Pause() => iSourceController.Pause();
        public void Stop() => iSourceController.Stop();
        public void Previous() => iSourceController.Previous();
        public void Next() => iSourceController.Next();
        public void Seek(uint aSeconds) => iSourceController.Seek(aSeconds);
        public void SeekRelative(int aSeconds) => iSourceController.SeekRelative(aSeconds);
        public void SetRepeat(bool aValue) => iSourceController.SetRepeat(aValue);
        public void SetShuffle(bool aValue) => iSourceController.SetShuffle(aValue);

        // IWatcher<ITopologySource>

        public void ItemOpen(string aId, ITopologySource aValue)
        {
            CreateControllers(aValue);
        }

        public void ItemUpdate(string aId, ITopologySource aValue, ITopologySource aPrevious)
        {
            // The old pair is torn down before the new one is built, so the old controllers stop
            // writing into the shared states before the new ones start.
            DisposeControllers();
            CreateControllers(aValue);
        }

        public void ItemClose(string aId, ITopologySource aValue)
        {
            // Only disposes; no controllers exist again until the next ItemOpen.
            DisposeControllers();
        }

        private void CreateControllers(ITopologySource aSource)
        {
            // A room without a current source (no group) still gets controllers, whose commands
            // are not supported.
            if (aSource.Group != null && TransportControllerFactory.CanCreateGroup(aSource.Group))
            {
                // The group's transport service is used only when the source has a group and the
                // factory accepts it; a group that CanCreateGroup rejects falls through to a
                // controller built from the source itself.
                iTransportController = TransportControllerFactory.Create(aSource.Group, iTransportState, iLog);
            }
            else
            {
                iTransportController = TransportControllerFactory.Create(aSource, iTransportState, iLog);
            }
            // Created last because it takes the new transport controller as well as both shared
            // states.
            iSourceController = SourceControllerFactory.Create(iRoom.Network, aSource, iSourceState, iTransportState, iTransportController, iLog);
        }

        private void DisposeControllers()
        {
            // Disposed in reverse order of creation, the source controller first since it holds
            // the transport controller; the transport controller is disposed only if it implements
            // IDisposable, and nulling both fields makes a repeated call do nothing.
            iSourceController?.Dispose();
            iSourceController = null;
            (iTransportController as IDisposable)?.Dispose();
            iTransportController = null;
        }
    }

    /// <summary>
    /// The transport state of a room, stopped and without controls until a controller writes it.
    /// </summary>
    public class WatchableTransportState : IWatchableTransportState, IDisposable
    {
        public WatchableTransportState(IWatchableThread aThread)
        {
            // App.TransportState names the constant class, since inside this class TransportState
            // refers to the property.
            TransportState = new Watchable<string>(aThread, "TransportState", App.TransportState.kStopped);
            Repeat = new Watchable<bool>(aThread, "Repeat", false);
            Shuffle = new Watchable<bool>(aThread, "Shuffle", false);
            CanPause = new Watchable<bool>(aThread, "CanPause", false);
            CanSeek = new Watchable<bool>(aThread, "CanSeek", false);
            CanNext = new Watchable<bool>(aThread, "CanNext", false);
            CanPrev = new Watchable<bool>(aThread, "CanPrev", false);
            HasPlayMode = new Watchable<bool>(aThread, "HasPlayMode", false);
            // Every capability starts false and the state stopped, the values a room shows before
            // any controller writes.
            HasTransportControl = new Watchable<bool>(aThread, "HasTransportControl", false);
        }

        public Watchable<string> TransportState { get; }
        public Watchable<bool> Repeat { get; }
        public Watchable<bool> Shuffle { get; }
        public Watchable<bool> CanPause { get; }
        public Watchable<bool> CanSeek { get; }
        public Watchable<bool> CanNext { get; }
        public Watchable<bool> CanPrev { get; }
        public Watchable<bool> HasPlayMode { get; }
        public Watchable<bool> HasTransportControl { get; }

        public void Dispose()
        {
            TransportState.Dispose();
            Repeat.Dispose();
            Shuffle.Dispose();
            CanPause.Dispose();
            CanSeek.Dispose();
            CanNext.Dispose();
            CanPrev.Dispose();
            HasPlayMode.Dispose();
            HasTransportControl.Dispose();
        }
    }

    /// <summary>
    /// The source state of a room: no snapshot and no next-track info until a controller writes it.
    /// </summary>
    public class WatchableSourceState : IWatchableSourceState, IDisposable
    {
        public WatchableSourceState(IWatchableThread aThread)
        {
            HasSnapshot = new Watchable<bool>(aThread, "HasSnapshot", false);
            HasInfoNext = new Watchable<bool>(aThread, "HasInfoNext", false);
            // InfoNext starts null while HasInfoNext is false.
            InfoNext = new Watchable<IInfoMetadata>(aThread, "InfoNext", null);
        }

        public Watchable<bool> HasSnapshot { get; }
        public Watchable<bool> HasInfoNext { get; }
        public Watchable<IInfoMetadata> InfoNext { get; }

        public void Dispose()
        {
            HasSnapshot.Dispose();
            HasInfoNext.Dispose();
            InfoNext.Dispose();
        }
    }
}
