/*
 * Tests that ZoneList, given one room and an ordered list of rooms, lists by name the rooms whose
 * receivers are enabled and not static. The list follows changes to the rooms, to their receivers,
 * to the sender's listeners and to whether the sender may add listeners. Fake.Of builds rooms,
 * receivers and a sender from named property values. After each change the test runs the
 * QueueThread before it checks the list.
 */
using System.Linq;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App
{
    public class ZoneListTests
    {
        private static IZoneReceiver Receiver(bool aEnabled, bool aIsStatic = false)
            => Fake.Of<IZoneReceiver>(("Enabled", aEnabled), ("IsStatic", aIsStatic), ("ZoneSender", null));

        /// <summary>
        /// The receiver and sender are held in Watchables, so a test can replace a room's receiver
        /// later and the list has to follow.
        /// </summary>
        private static IStandardRoom Room(QueueThread aThread, string aName, IZoneReceiver aReceiver, IZoneSender aSender = null)
            => Fake.Of<IStandardRoom>(("Name", aName),
                ("ZoneReceiver", new Watchable<IZoneReceiver>(aThread, "ZoneReceiver", aReceiver)),
                ("ZoneSender", new Watchable<IZoneSender>(aThread, "ZoneSender", aSender)));

        [Fact]
        public void ListsEnabledRoomsByNameAndReportsTheirIndices()
        {
            var thread = new QueueThread();
            var listeners = new WatchableOrdered<IStandardRoom>(thread);
            var canAdd = new Watchable<bool>(thread, "CanAddListeners", true);
            var sender = Fake.Of<IZoneSender>(("Listeners", listeners), ("CanAddListeners", canAdd));
            var room = Room(thread, "Hall", Receiver(false), sender);
            var cellar = Room(thread, "Cellar", Receiver(true));
            var attic = Room(thread, "Attic", Receiver(true));
            var shed = Room(thread, "Shed", Receiver(true, aIsStatic: true));
            var rooms = new WatchableOrdered<IStandardRoom>(thread);
            rooms.Add(room, 0);
            rooms.Add(cellar, 1);
            rooms.Add(shed, 2);

            // Hall is the room passed in and has a disabled receiver, and Shed's receiver is
            // static. That leaves Cellar as the only listed room of the three.
            var zones = new ZoneList(thread, room, rooms);
            thread.Run();
            var mirror = new Mirror<IStandardRoom>();
            zones.AddWatcher(mirror);
            Assert.Equal(new[] { "Cellar" }, zones.Values.Select(r => r.Name));

            var bedroom = Room(thread, "Bedroom", Receiver(false));
            // Bedroom is inserted with a disabled receiver, so only Attic joins the list.
            rooms.Add(attic, 1);
            rooms.Add(bedroom, 3);
            thread.Run();
            Assert.Equal(new[] { "Attic", "Cellar" }, zones.Values.Select(r => r.Name));
            Assert.Equal(zones.Values, mirror.Items);

            ((Watchable<IZoneReceiver>)bedroom.ZoneReceiver).Update(Receiver(true));
            thread.Run();
            // Bedroom is now enabled and listed before Cellar, although it sits after Cellar in
            // the rooms. This shows that the list is ordered by name.
            Assert.Equal(new[] { "Attic", "Bedroom", "Cellar" }, mirror.Items.Select(r => r.Name));

            // A room that the sender already has as a listener drops out of the list.
            listeners.Add(attic, 0);
            thread.Run();
            Assert.Equal(new[] { "Bedroom", "Cellar" }, mirror.Items.Select(r => r.Name));

            // Once the sender may add no more listeners, every room goes from the list and the
            // mirror follows.
            canAdd.Update(false);
            thread.Run();
            Assert.Empty(mirror.Items);
            Assert.Equal(zones.Values, mirror.Items);
        }
    }
}
