/*
 * Exercises PinsManager on a simulated house. The constructor builds the network, the chain of
 * topology layers, the house and the product injector on a TestThread. It then sets the manager
 * watching the house's rooms and waits until the Lounge room reports pins. The class itself
 * supplies localised text, returning each key unchanged, and it collects notification messages, so
 * the tests look for keys such as Pin.Invoke.Success among the notices. Reads of house and pin
 * state go through On and WaitFor on the test thread.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using bravarex.Core;
using bravarex.Core.Pins;
using Core.Common.Notifications;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using Redux;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.BravarexCore
{
    /// <summary>The app's PinsManager on the simulated house: pins set, played, swapped and deleted on a room.</summary>
    public class PinsTests : IDisposable, ILocalisedTextProvider, INotificationManager
    {
        private readonly meldaTo.Log iLog = new meldaTo.Log();
        private readonly TestThread iThread = new TestThread();
        private readonly TopologyNetwork iNetwork;
        private readonly StandardHouse iHouse;
        private readonly InjectorAll iInjector;
        private readonly InjectorAllWatcherService iProducts;
        private readonly PinsManager iPins;
        private readonly ConcurrentQueue<string> iNotices = new ConcurrentQueue<string>();
        private readonly string iRoom;
        /// <summary>
        /// Latest PinsState for the Lounge, written by the subscription set up in the constructor.
        /// </summary>
        private PinsState iState;

        public PinsTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
            // Each topology layer wraps the one before it, from Topology1 on the network up to
            // Topology6, whose rooms the house is built on.
            var topology = new Topology6(new Topology5(new Topology4(new Topology3(new Topology2(new Topology1(iNetwork, iLog), iLog), iLog), iLog), iLog), iLog);
            iHouse = new StandardHouse(iNetwork, topology.Rooms, iLog);
            iInjector = new InjectorAll(iLog, false);
            // Products found by this watcher are added to and removed from the network through
            // these two callbacks.
            iProducts = new InjectorAllWatcherService("av.cyretro.org", "Product", 1, iLog, iNetwork.Add, iNetwork.Remove);
            iInjector.AddWatcher(iProducts);
            iPins = new PinsManager(iThread, this, this, iLog);
            // The store's reducer returns the state unchanged, so actions dispatched to it leave
            // the empty AppState as it is.
            iPins.Subscribe(new Store<AppState>((s, a) => s, new AppState()));
            iThread.Execute(() => iPins.WatchHouse(iHouse.Rooms));
            WaitFor(() => iHouse.Rooms.Values.Any(r => r.Name == "Lounge"));
            iRoom = On(() => iHouse.Rooms.Values.Single(r => r.Name == "Lounge").Id);
            iPins.GetStateFor(iRoom).Subscribe(s => iState = s);
            // Every test starts from a Lounge that already has pins; the tests rely on slot 0
            // holding Morning Jazz.
            WaitFor(() => iState.CurrentStatus == EPinsStatus.HasPins);
        }

        /// <summary>
        /// Takes things down in the reverse order of construction: the manager, the watcher, the
        /// injector, the house, the network, and last the thread they all ran on.
        /// </summary>
        public void Dispose()
        {
            iPins.Dispose();
            iInjector.RemoveWatcher(iProducts);
            iInjector.Dispose();
            iHouse.Dispose();
            iNetwork.Dispose();
            iThread.Dispose();
        }

        public string Language => "en";
        public string Text(string key, string comment) => key;
        public void ShowNotification(INotification notification) => iNotices.Enqueue(notification.Message);
        public void UpdateNotification(INotification updatedNotification) { }
        public void DismissNotification(uint notificationId) { }

        /// <summary>
        /// Runs the function on the test thread and returns what it produced, read once Execute has
        /// returned.
        /// </summary>
        private T On<T>(Func<T> aFunction)
        {
            T result = default;
            iThread.Execute(() => result = aFunction());
            return result;
        }

        /// <summary>
        /// Polls the condition on the test thread every 10 ms and fails the test after 5 seconds.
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

        /// <summary>
        /// Reads the title tag of the pin in the given slot of the latest state.
        /// </summary>
        private string Title(int aIndex) => iState.ThePins[aIndex][new TagManager().Pins.Title].Value;

        /// <summary>
        /// Builds metadata for a radio-station pin: a title plus the pin mode, type and URI tags,
        /// with an id made from the title.
        /// </summary>
        private static IMediaMetadata Station(string aTitle, string aUri)
        {
            var tags = new TagManager();
            var datum = new MediaDatum("id-" + aTitle);
            datum.Add(tags.Audio.Title, aTitle);
            datum.Add(tags.Pins.Mode, "tunein");
            datum.Add(tags.Pins.Type, "station");
            datum.Add(tags.Pins.Uri, aUri);
            return datum;
        }

        /// <summary>
        /// Wraps the pin data in slot aIndex as an IPin, the form the swap payload takes.
        /// </summary>
        private IPin Pin(int aIndex) => new Pin(iRoom, (uint)aIndex, iState.ThePins[aIndex], new PinsComparer(), this, new TagManager());

        [Fact]
        public void StationPinnedToTheRoomPlaysFromItsSlot()
        {
            var station = Station("Classic Radio", "http://127.0.0.1/radio/classic");
            Assert.True(iPins.CanPinToDevice(iRoom, station));

            iPins.SetPin(iRoom, 1, station, false);
            // ElementAtOrDefault gives null until slot 1 exists, so this waits for the new pin to
            // appear in the state.
            WaitFor(() => iState.ThePins.ElementAtOrDefault(1) != null);
            Assert.Equal("Classic Radio", Title(1));

            iPins.InvokePinIndex(iRoom, 1);
            var room = On(() => iHouse.Rooms.Values.Single(r => r.Id == iRoom));
            using (var info = On(() => room.CreateInfoController()))
            {
                // Playback of the pin is confirmed by the room's info metadata reaching the
                // station URI.
                WaitFor(() => info.Metadata.Value?.Uri == "http://127.0.0.1/radio/classic");
            }
            WaitFor(() => iNotices.Contains("Pin.Invoke.Success"));
        }

        [Fact]
        public void SwappedPinsChangeSlots()
        {
            iPins.SetPin(iRoom, 1, Station("Classic Radio", "http://127.0.0.1/radio/classic"), false);
            WaitFor(() => iState.ThePins.ElementAtOrDefault(1) != null);
            // Swaps slot 0, which holds Morning Jazz, with slot 1, which holds Classic Radio.
            var payload = new PinSwapPayload(Pin(0), Pin(1));
            Assert.True(iPins.CanSwap(iRoom, payload));

            iPins.Swap(iRoom, payload);

            WaitFor(() => Title(0) == "Classic Radio");
            Assert.Equal("Morning Jazz", Title(1));
        }

        [Fact]
        public void DeletedPinLeavesTheRoom()
        {
            iPins.DeletePins(iRoom, new[] { iState.ThePins[0] });

            // Deleting the pin in slot 0 is expected to leave the room with the Empty status.
            WaitFor(() => iState.CurrentStatus == EPinsStatus.Empty);
            WaitFor(() => iNotices.Contains("Pin.Delete.Success"));
        }

        [Fact]
        public void PinsHandedOnFromTwoThreadsAtOnceAreListedOnce()
        {
            // Repeated 100 times because the two threads have to race; the Barrier releases both
            // together so their UpdateCollection calls overlap, and Morning Jazz must still be
            // listed only once.
            for (var i = 0; i < 100; i++)
            {
                // The collection schedules its work on the test thread, so it is read there
                // through On.
                var pins = new PinCollection(new PinsComparer(), this, iThread.Schedule, () => false);
                using var start = new Barrier(2);
                var threads = Enumerable.Range(0, 2).Select(_ => new Thread(() => { start.SignalAndWait(); pins.UpdateCollection(iRoom, iState.ThePins); })).ToList();
                threads.ForEach(t => t.Start());
                threads.ForEach(t => t.Join());
                Assert.Equal(new[] { "Morning Jazz" }, On(() => pins.Select(p => p.Title).ToArray()));
            }
        }

        [Fact]
        public void InvokingAnEmptySlotReportsAnError()
        {
            // Slot 5 holds no pin, so invoking it is expected to raise the error notice.
            iPins.InvokePinIndex(iRoom, 5);

            WaitFor(() => iNotices.Contains("Pin.Invoke.Error"));
        }
    }
}
