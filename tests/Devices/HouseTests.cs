/*
 * Stacks six topology layers over a simulated network and builds a StandardHouse from the
 * outermost layer's rooms. InjectorAll discovers Product and ContentDirectory services into the
 * network, and the constructor waits for two rooms. Tests act through room controllers, music,
 * radio and pin watchers, and a media server session, then poll until the effect is reported.
 * Watchable state is read through On on iThread, and network tasks are awaited for up to 5 seconds
 * through Result.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.Devices
{
    /// <summary>The app's topology and 017's watchers and controllers on the simulated house, found through 019's InjectorAll.</summary>
    public class HouseTests : IDisposable
    {
        private readonly meldaTo.Log iLog = new meldaTo.Log();
        private readonly TestThread iThread = new TestThread();
        private readonly TopologyNetwork iNetwork;
        private readonly StandardHouse iHouse;
        private readonly InjectorAll iInjector;
        private readonly InjectorAllWatcherService iProducts;
        private readonly InjectorAllWatcherService iServers;

        public HouseTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
            // Each Topology layer wraps the one before it, starting from the network, and only the
            // outermost layer's Rooms feed the house.
            var topology = new Topology6(new Topology5(new Topology4(new Topology3(new Topology2(new Topology1(iNetwork, iLog), iLog), iLog), iLog), iLog), iLog);
            iHouse = new StandardHouse(iNetwork, topology.Rooms, iLog);
            iInjector = new InjectorAll(iLog, false);
            // Each watcher service matches one service domain, type and version, and passes found
            // services to the network's Add and Remove.
            iProducts = new InjectorAllWatcherService("av.cyretro.org", "Product", 1, iLog, iNetwork.Add, iNetwork.Remove);
            iServers = new InjectorAllWatcherService("upnp.org", "ContentDirectory", 1, iLog, iNetwork.Add, iNetwork.Remove);
            iInjector.AddWatcher(iProducts);
            iInjector.AddWatcher(iServers);
            // Construction blocks until discovery has produced both simulated rooms, so every test
            // starts with Kitchen and Lounge present.
            WaitFor(() => iHouse.Rooms.Values.Count() == 2);
        }

        public void Dispose()
        {
            iInjector.RemoveWatcher(iProducts);
            iInjector.RemoveWatcher(iServers);
            iInjector.Dispose();
            // The house is disposed after discovery is stopped and before the network it was built
            // on.
            iHouse.Dispose();
            iNetwork.Dispose();
            iThread.Dispose();
        }

        /// <summary>
        /// Runs aFunction through iThread.Execute and returns the value it stored in the captured
        /// local.
        /// </summary>
        private T On<T>(Func<T> aFunction)
        {
            T result = default;
            iThread.Execute(() => result = aFunction());
            return result;
        }

        /// <summary>
        /// Each check runs on iThread through On and is retried every 10 ms until 5 seconds have
        /// passed.
        /// </summary>
        private void WaitFor(Func<bool> aCondition)
        {
            var clock = Stopwatch.StartNew();
            while (!On(aCondition))
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(5), "timed out");
                Thread.Sleep(10);
            }
        }

        /// <summary>Waits, on the test thread, for a task completed on the network thread.</summary>
        private static T Result<T>(Task<T> aTask)
        {
            Assert.True(aTask.Wait(TimeSpan.FromSeconds(5)), "timed out");
            return aTask.Result;
        }

        /// <summary>
        /// Single fails unless exactly one room has the name. Callers invoke it through On.
        /// </summary>
        private IStandardRoom Room(string aName) => iHouse.Rooms.Values.Single(r => r.Name == aName);

        /// <summary>
        /// Id, title and URI all come from aTitle; for example, 'one' gives the id 'id-one'.
        /// </summary>
        private IMediaDatum Track(string aTitle)
        {
            var tags = new TagManager();
            var datum = new MediaDatum("id-" + aTitle);
            datum.Add(tags.Audio.Title, aTitle);
            datum.Add(tags.Audio.Uri, "http://127.0.0.1/music/" + aTitle + ".flac");
            return datum;
        }

        /// <summary>
        /// Reads presets 0 through Total on iThread and returns their titles in snapshot order once
        /// the read callback fires.
        /// </summary>
        private string[] Titles(IWatchable<IWatchableSnapshot<IMediaPreset>> aSnapshot)
        {
            var read = new TaskCompletionSource<string[]>();
            iThread.Execute(() => aSnapshot.Value.Read(0, aSnapshot.Value.Total, CancellationToken.None,
                f => read.SetResult(f.Data.Select(p => p[new TagManager().Audio.Title].Value).ToArray())));
            return Result(read.Task);
        }

        [Fact]
        public void HouseListsTheSimulatedRoomsByName()
        {
            // Kitchen before Lounge is the order in which the house must list them.
            Assert.Equal(new[] { "Kitchen", "Lounge" }, On(() => iHouse.Rooms.Values.Select(r => r.Name).ToArray()));
        }

        [Fact]
        public async Task VolumeSetThroughTheRoomsControllerIsReportedBack()
        {
            // The controller is fetched on iThread. Completion of SetVolume isn't enough on its
            // own: the watcher must report 45.
            var volume = On(() => Room("Lounge").CreateZoneVolumeControllerProvider().MasterVolumeController.Value);
            uint reported = 0;
            // The watcher stores each reported volume, and disposing it at the end of the block
            // stops the updates.
            using (On(() => volume.Volume.CreateWatcher(v => reported = v)))
            {
                await volume.SetVolume(45);
                WaitFor(() => reported == 45);
            }
        }

        [Fact]
        public async Task TracksInsertedThroughThePlaylistWriterFillThePlaylistInOrder()
        {
            var room = On(() => Room("Lounge"));
            using (var music = On(() => new StandardRoomWatcherMusic(room, iLog)))
            using (var controller = On(() => room.CreateController()))
            {
                // The playlist writer is used only after the music watcher reports Enabled.
                WaitFor(() => music.Enabled.Value);

                await music.PlaylistWriter.Play(new[] { "one", "two", "three" }.Select(Track));

                // Waiting for Total to reach 3 lets Titles read all inserts, which must come back
                // in insertion order.
                WaitFor(() => music.Snapshot.Value.Total == 3);
                Assert.Equal(new[] { "one", "two", "three" }, Titles(music.Snapshot));
                WaitFor(() => controller.TransportState.Value == TransportState.kPlaying);
            }
        }

        [Fact]
        public async Task GroupedReceiverFollowsTheSender()
        {
            var lounge = On(() => Room("Lounge"));
            var kitchen = On(() => Room("Kitchen"));
            using (var music = On(() => new StandardRoomWatcherMusic(lounge, iLog)))
            using (var loungeController = On(() => lounge.CreateController()))
            using (var kitchenController = On(() => kitchen.CreateController()))
            {
                WaitFor(() => music.Enabled.Value);
                await music.PlaylistWriter.Play(Track("shared"));

                // Kitchen joins Lounge as a receiver. The checks below expect Lounge as its sender
                // and Kitchen as the sender's only listener.
                kitchen.GroupWith(lounge);

                WaitFor(() => kitchen.ZoneReceiver.Value.ZoneSender?.Room == lounge);
                Assert.Equal(new[] { kitchen }, On(() => lounge.ZoneSender.Value.Listeners.Values.ToArray()));
                WaitFor(() => kitchenController.TransportState.Value == TransportState.kPlaying);

                // On needs a return value, hence the true. Pausing the sender must carry over to
                // the receiver.
                On(() => { loungeController.Pause(); return true; });

                WaitFor(() => kitchenController.TransportState.Value == TransportState.kPaused);

                kitchen.UnGroup();

                WaitFor(() => kitchen.ZoneReceiver.Value.ZoneSender == null);
                // Once ungrouped, the receiver is expected to stop rather than keep the sender's
                // paused state.
                Assert.Equal(TransportState.kStopped, On(() => kitchenController.TransportState.Value));
            }
        }

        [Fact]
        public void StationPickedFromTheRadioListPlaysInTheRoom()
        {
            var room = On(() => Room("Kitchen"));
            using (var radio = On(() => new StandardRoomWatcherRadio(room, iLog)))
            using (var controller = On(() => room.CreateController()))
            using (var info = On(() => room.CreateInfoController()))
            {
                // The radio list must hold exactly one station before its first preset is read.
                WaitFor(() => radio.Enabled.Value && radio.Snapshot.Value.Total == 1);
                var read = new TaskCompletionSource<IMediaPreset>();
                iThread.Execute(() => radio.Snapshot.Value.Read(0, 1, CancellationToken.None, f => read.SetResult(f.Data.Single())));

                // Playing the station must also take the room out of standby, which is checked
                // last.
                Result(read.Task).Play();

                WaitFor(() => controller.TransportState.Value == TransportState.kPlaying && room.Source.Value.IsRadioSource());
                Assert.Equal("Jazz FM", On(() => info.Metadata.Value.Metadata[new TagManager().Audio.Title].Value));
                Assert.Equal(EStandby.eOff, On(() => room.Standby.Value));
            }
        }
    
        [Fact]
        public async Task PinSetOnTheRoomIsKeptAndPlaysItsStation()
        {
            var room = On(() => Room("Lounge"));
            using (var pins = On(() => new StandardRoomWatcherPins(room, iLog)))
            using (var info = On(() => room.CreateInfoController()))
            {
                WaitFor(() => pins.Enabled.Value);

                // The pin is written at index 2, and the preset is later read back from that same
                // index.
                await pins.Set(2, "tunein", "Station", "http://127.0.0.1/radio/classic", "Classic Radio", "", false, null);

                WaitFor(() => pins.DevicePinCountSparse.Value == 2);
                var read = new TaskCompletionSource<IMediaPreset>();
                iThread.Execute(() => pins.Snapshot.Value.Read(2, 1, CancellationToken.None, f => read.SetResult(f.Data.Single())));
                await Result(read.Task).Play();

                // Success means the room moved to a radio source whose metadata URI is the pinned
                // one.
                WaitFor(() => room.Source.Value.IsRadioSource() && info.Metadata.Value.Uri == "http://127.0.0.1/radio/classic");
            }
        }
    
        [Fact]
        public async Task AlbumFromTheMediaServerPlayedInARoomFillsItsPlaylist()
        {
            // StandardMedia collects music endpoints from the same network, and exactly one is
            // expected.
            var media = new StandardMedia(iNetwork, iLog);
            WaitFor(() => media.MusicEndpoints.Values.Any());
            var server = On(() => media.MusicEndpoints.Values.Single());
            var opened = new TaskCompletionSource<IMediaEndpointSession>();
            // The session arrives through a callback, which is turned into a task so that Result
            // can wait for it.
            server.CreateSession("test", opened.SetResult, null);
            var session = Result(opened.Task);
            var browsed = new TaskCompletionSource<IMediaDatum[]>();
            // Browse is given null, and once it calls back, the whole snapshot is read on iThread.
            iThread.Execute(() => session.Browse(null, () => session.Snapshot.Read(0, session.Snapshot.Total, CancellationToken.None, f => browsed.SetResult(f.Data.ToArray()))));
            var album = Result(browsed.Task).Single(a => a[new TagManager().Audio.Title].Value == "Kind of Blue");
            var room = On(() => Room("Kitchen"));
            using (var music = On(() => new StandardRoomWatcherMusic(room, iLog)))
            {
                WaitFor(() => music.Enabled.Value);

                // TrackCollector expands the album into tracks under the Policy below.
                var tracks = Result(new TrackCollector(iThread, new Policy()).Collect(server, album, CancellationToken.None, null));
                await music.PlaylistWriter.Play(tracks);

                WaitFor(() => music.Snapshot.Value.Total == 3);
                // The album's three tracks must land in this order.
                Assert.Equal(new[] { "So What", "Freddie Freeloader", "Blue in Green" }, Titles(music.Snapshot));
            }
        }

        /// <summary>
        /// Caps collection at 100 tracks, expands any datum that has a type, and plays only items
        /// that have a URI tag.
        /// </summary>
        private class Policy : ITrackCollectorPolicy
        {
            public uint MaxTracks => 100;
            public bool CanExpand(IMediaDatum datum) => datum.Type.Any();
            public bool CanPlay(IMediaDatum datum) => datum[new TagManager().Audio.Uri] != null;
        }
    }
}
