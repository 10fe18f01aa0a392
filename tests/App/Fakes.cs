/*
 * Hand-run test doubles. QueueThread holds scheduled work until the test calls Run. Fake builds an
 * interface whose getters answer from a name table. Mirror replays ordered-watcher events into a
 * list and logs each one as text, so tests can compare Items and Events with expected values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyreTro.Os.App;

namespace Tests.App
{
    /// <summary>A watchable thread run by hand: Schedule queues, Run drains the queue on the test thread.</summary>
    public sealed class QueueThread : IWatchableThread
    {
        private readonly Queue<Action> queue = new Queue<Action>();

        /// <summary>
        /// Assert does nothing and Execute runs the action at once on the caller, so only Schedule
        /// defers work.
        /// </summary>
        public void Assert() { }
        public void Schedule(Action aAction) => queue.Enqueue(aAction);
        public void Execute(Action aAction) => aAction();

        /// <summary>
        /// Drains until the queue is empty, so actions scheduled by a running action also run in
        /// this call.
        /// </summary>
        public void Run()
        {
            while (queue.Count > 0) queue.Dequeue()();
        }
    }

    /// <summary>An interface whose property getters answer from a table; anything else throws.</summary>
    public class Fake : DispatchProxy
    {
        private Dictionary<string, object> values;

        /// <summary>
        /// Each pair names a property without "get_"; for example, Of&lt;T&gt;(("Name", "x"))
        /// answers "x" for Name. A repeated name makes ToDictionary throw.
        /// </summary>
        public static T Of<T>(params (string Name, object Value)[] aValues)
        {
            var proxy = Create<T, Fake>();
            ((Fake)(object)proxy).values = aValues.ToDictionary(v => v.Name, v => v.Value);
            return proxy;
        }

        protected override object Invoke(MethodInfo aMethod, object[] aArgs)
        {
            // Only getters listed in the table answer; any other member throws
            // NotSupportedException naming that member.
            if (aMethod.Name.StartsWith("get_") && values.TryGetValue(aMethod.Name.Substring(4), out var value)) return value;
            throw new NotSupportedException(aMethod.Name);
        }
    }

    /// <summary>Applies the reported adds, moves and removes to a list, checking each item against its index.</summary>
    public class Mirror<T> : IOrderedWatcher<T>
    {
        public readonly List<T> Items = new List<T>();
        public readonly List<string> Events = new List<string>();

        public void OrderedOpen() => Events.Add("open");
        public void OrderedInitialised() => Events.Add("initialised");
        public void OrderedClose() => Events.Add("close");
        public void OrderedAdd(T aItem, uint aIndex) { Events.Add($"add {aItem} {aIndex}"); Items.Insert((int)aIndex, aItem); }

        /// <summary>
        /// Checks that the item sits at aFrom before moving it; aTo applies after the removal, so
        /// [a,b,c] with a moved from 0 to 2 gives [b,c,a].
        /// </summary>
        public void OrderedMove(T aItem, uint aFrom, uint aTo)
        {
            Events.Add($"move {aItem} {aFrom} {aTo}");
            Xunit.Assert.Equal(aItem, Items[(int)aFrom]);
            Items.RemoveAt((int)aFrom);
            Items.Insert((int)aTo, aItem);
        }

        public void OrderedRemove(T aItem, uint aIndex)
        {
            Events.Add($"remove {aItem} {aIndex}");
            Xunit.Assert.Equal(aItem, Items[(int)aIndex]);
            Items.RemoveAt((int)aIndex);
        }
    }
}
