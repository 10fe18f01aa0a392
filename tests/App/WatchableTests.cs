/*
 * Tests that a watchable value, an ordered list and an unordered set report to each watcher in the
 * same sequence: an open that carries the current contents, then each change, then a close.
 * Watchers added with AddWatcher get their callbacks as the calls happen, with no run of the
 * QueueThread. Watchers from CreateWatcher see nothing until the thread is run. The recorders and
 * Mirror turn each callback into a string, so a test can compare the whole sequence at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App
{
    public class WatchableTests
    {
        /// <summary>
        /// Records each callback as a string. Updates keep the new and previous values but drop the
        /// id, and closes keep only the value.
        /// </summary>
        private class Recorder : IWatcher<int>
        {
            public readonly List<string> Events = new List<string>();
            public void ItemOpen(string aId, int aValue) => Events.Add($"open {aId} {aValue}");
            public void ItemUpdate(string aId, int aValue, int aPrevious) => Events.Add($"update {aValue} {aPrevious}");
            public void ItemClose(string aId, int aValue) => Events.Add($"close {aValue}");
        }

        [Fact]
        public void WatcherSeesOpenUpdateCloseInOrder()
        {
            var watchable = new Watchable<int>(new QueueThread(), "volume", 1);
            var watcher = new Recorder();

            watchable.AddWatcher(watcher);
            Assert.True(watchable.Update(2));
            // Setting the value the watchable already holds returns false and tells no watcher, so
            // the expected events have no second update.
            Assert.False(watchable.Update(2));
            watchable.RemoveWatcher(watcher);
            // Removing the watcher closed it with the value 2, so this later update reaches no
            // one.
            watchable.Update(3);

            Assert.Equal(new[] { "open volume 1", "update 2 1", "close 2" }, watcher.Events);
        }

        [Fact]
        public void CreatedWatcherRunsOnTheThreadUntilDisposed()
        {
            var thread = new QueueThread();
            var watchable = new Watchable<string>(thread, "name", "Kitchen");
            var seen = new List<(string, bool)>();

            var watcher = watchable.CreateWatcher((value, initial) => seen.Add((value, initial)));
            // Nothing is reported when the watcher is created. The first call, flagged as initial,
            // waits until the thread's queue is run.
            Assert.Empty(seen);
            thread.Run();
            watchable.Update("Lounge");
            watcher.Dispose();
            // Lounge was set before Dispose and is reported. Study was set after Dispose and is
            // not, although both come before the second Run.
            watchable.Update("Study");
            thread.Run();

            Assert.Equal(new[] { ("Kitchen", true), ("Lounge", false) }, seen);
        }

        [Fact]
        public void DisposingTheWatchableClosesItsWatchers()
        {
            var watchable = new Watchable<int>(new QueueThread(), "v", 5);
            var watcher = new Recorder();
            watchable.AddWatcher(watcher);

            watchable.Dispose();
            // Disposing the watchable already closed the watcher with 5, so removing it afterwards
            // adds no second close.
            watchable.RemoveWatcher(watcher);

            Assert.Equal(new[] { "open v 5", "close 5" }, watcher.Events);
        }

        [Fact]
        public void OrderedWatcherGetsTheListThenEachChangeWithItsIndex()
        {
            var list = new WatchableOrdered<string>(new QueueThread());
            list.Add("b", 0);
            // Inserting at index 0 twice leaves [a, b]. The open replays that list item by item
            // with indices, and then sends initialised.
            list.Add("a", 0);
            var mirror = new Mirror<string>();

            list.AddWatcher(mirror);
            list.Add("c", 2);
            // Adding c at 2 gives [a, b, c]. Moving a to 2 is reported as from 0 to 2 and leaves
            // [b, c, a]. Removing b is then reported at index 0 and leaves [c, a].
            list.Move("a", 2);
            list.Remove("b");
            // Removing an item the list does not hold sends no event.
            list.Remove("x");
            list.RemoveWatcher(mirror);

            Assert.Equal(new[] { "open", "add a 0", "add b 1", "initialised", "add c 2", "move a 0 2", "remove b 0", "close" }, mirror.Events);
            Assert.Equal(list.Values, mirror.Items);
        }

        [Fact]
        public void UnorderedWatcherGetsTheSetThenAddsAndRemoves()
        {
            var set = new WatchableUnordered<int>(new QueueThread());
            set.Add(1);
            var events = new List<string>();
            var watcher = new UnorderedRecorder(events);

            set.AddWatcher(watcher);
            set.Add(2);
            set.Remove(1);
            // The set does not hold 7, so removing it sends nothing. No close is expected because
            // the watcher is never removed.
            set.Remove(7);

            Assert.Equal(new[] { "open", "add 1", "initialised", "add 2", "remove 1" }, events);
            Assert.Equal(new[] { 2 }, set.Values);
        }

        private class UnorderedRecorder : IUnorderedWatcher<int>
        {
            private readonly List<string> events;
            public UnorderedRecorder(List<string> aEvents) => events = aEvents;
            public void UnorderedOpen() => events.Add("open");
            public void UnorderedInitialised() => events.Add("initialised");
            public void UnorderedClose() => events.Add("close");
            public void UnorderedAdd(int aItem) => events.Add($"add {aItem}");
            public void UnorderedRemove(int aItem) => events.Add($"remove {aItem}");
        }

        [Fact]
        public void OrderedCreateWatcherReportsTheValuesAfterEachChange()
        {
            var thread = new QueueThread();
            var list = new WatchableOrdered<string>(thread);
            list.Add("a", 0);
            var seen = new List<string>();

            // Each callback gets the whole list, joined here with commas. Leaving the using block
            // disposes the watcher, which the test does before checking what was seen.
            using (list.CreateWatcher(values => seen.Add(string.Join(",", values))))
            {
                thread.Run();
                list.Add("b", 1);
                list.Remove("a");
            }

            Assert.Equal(new[] { "a", "a,b", "b" }, seen);
        }
    }
}
