/*
 * Provides watchable containers for one value, an ordered list and an unordered collection, each
 * telling its attached watchers about every change. WatchableBase holds the thread, the watcher
 * list and one lock that it shares with the subclasses. Each mutation changes the stored values
 * under that lock, then calls the watchers outside it, from a copy of the list. A watcher given to
 * AddWatcher is first sent the current state and then the later changes; RemoveWatcher and Dispose
 * send it the closing callback. The thread methods only forward to the thread given at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>Base of the watchables: forwards the thread calls and keeps the watcher list.</summary>
    public abstract class WatchableBase<TWatcher> : IWatchableThread, IDisposable
    {
        /// <summary>
        /// Assert, Schedule and Execute all go to this thread; nothing in these classes moves work
        /// onto it by itself.
        /// </summary>
        protected readonly IWatchableThread iThread;
        /// <summary>
        /// Read and changed only under iLock; callbacks run over copies of this list, never over
        /// the list itself.
        /// </summary>
        protected readonly List<TWatcher> iWatchers = new List<TWatcher>();
        /// <summary>
        /// Subclasses guard their stored values with this same lock, so values and watchers are
        /// read and changed under one lock.
        /// </summary>
        protected readonly object iLock = new object();

        protected WatchableBase(IWatchableThread aThread)
        {
            iThread = aThread;
        }

        public void Assert() => iThread.Assert();
        public void Schedule(Action aAction) => iThread.Schedule(aAction);
        public void Execute(Action aAction) => iThread.Execute(aAction);

        // Copied so a watcher may add or remove watchers from inside its callback.
        protected TWatcher[] Watchers()
        {
            lock (iLock)
            {
                return iWatchers.ToArray();
            }
        }

        /// <summary>
        /// Duplicates are not checked: attaching a watcher twice makes it get each callback twice,
        /// and one Detach removes only one entry.
        /// </summary>
        protected void Attach(TWatcher aWatcher)
        {
            lock (iLock)
            {
                iWatchers.Add(aWatcher);
            }
        }

        /// <summary>
        /// True only when the watcher was in the list, so callers send a close callback just for a
        /// watcher they actually removed.
        /// </summary>
        protected bool Detach(TWatcher aWatcher)
        {
            lock (iLock)
            {
                return iWatchers.Remove(aWatcher);
            }
        }

        /// <summary>Closes every watcher still attached.</summary>
        public virtual void Dispose()
        {
            TWatcher[] watchers;
            // The list is copied and cleared under the lock and the watchers are closed
            // afterwards, so a Close callback that calls RemoveWatcher finds nothing and gets no
            // second close.
            lock (iLock)
            {
                watchers = iWatchers.ToArray();
                iWatchers.Clear();
            }
            foreach (var watcher in watchers)
            {
                Close(watcher);
            }
        }

        /// <summary>
        /// Sends the subclass's closing callback; Dispose calls it once for each watcher still
        /// attached.
        /// </summary>
        protected abstract void Close(TWatcher aWatcher);
    }

    /// <summary>A single value: a new watcher gets ItemOpen with the value, then ItemUpdate on each change, and ItemClose when removed.</summary>
    public class Watchable<T> : WatchableBase<IWatcher<T>>, IWatchable<T>
    {
        private readonly string iId;
        /// <summary>
        /// Read and written under iLock.
        /// </summary>
        private T iValue;

        public Watchable(IWatchableThread aThread, string aId, T aValue)
            : base(aThread)
        {
            iId = aId;
            iValue = aValue;
        }

        public T Value
        {
            get
            {
                lock (iLock)
                {
                    return iValue;
                }
            }
        }

        /// <summary>A value Equal to the current one changes nothing and gives false.</summary>
        public bool Update(T aValue)
        {
            T previous;
            lock (iLock)
            {
                previous = iValue;
                // Default equality: for a reference type without its own Equals, this compares
                // references, so a new object with the same content still counts as a change.
                if (EqualityComparer<T>.Default.Equals(previous, aValue))
                {
                    return false;
                }
                iValue = aValue;
            }
            // Each watcher gets the new value and the one it replaced, called after the lock is
            // released.
            foreach (var watcher in Watchers())
            {
                watcher.ItemUpdate(iId, aValue, previous);
            }
            return true;
        }

        public void AddWatcher(IWatcher<T> aWatcher)
        {
            Attach(aWatcher);
            // The value passed is read after attaching, so the watcher opens with the value
            // current at that moment.
            aWatcher.ItemOpen(iId, Value);
        }

        public void RemoveWatcher(IWatcher<T> aWatcher)
        {
            if (Detach(aWatcher))
            {
                // Removing a watcher that is not attached does nothing and sends no ItemClose.
                aWatcher.ItemClose(iId, Value);
            }
        }

        protected override void Close(IWatcher<T> aWatcher)
        {
            aWatcher.ItemClose(iId, Value);
        }
    }

    /// <summary>An ordered list: a new watcher gets OrderedOpen, an OrderedAdd per item in order, then OrderedInitialised.</summary>
    public class WatchableOrdered<T> : WatchableBase<IOrderedWatcher<T>>, IWatchableOrdered<T>
    {
        /// <summary>
        /// List order is the index order reported to watchers; guarded by iLock.
        /// </summary>
        private readonly List<T> iValues = new List<T>();

        public WatchableOrdered(IWatchableThread aThread)
            : base(aThread)
        {
        }

        public IEnumerable<T> Values
        {
            get
            {
                lock (iLock)
                {
                    // A copy, so callers can enumerate it while other threads change the list.
                    return iValues.ToArray();
                }
            }
        }

        public void Add(T aItem, uint aIndex)
        {
            lock (iLock)
            {
                // aIndex must run from 0 to the current count; List.Insert throws otherwise,
                // before any watcher is told.
                iValues.Insert((int)aIndex, aItem);
            }
            foreach (var watcher in Watchers())
            {
                watcher.OrderedAdd(aItem, aIndex);
            }
        }

        public void Move(T aItem, uint aIndex)
        {
            uint from;
            lock (iLock)
            {
                // from is the first equal item's position, and aIndex is a position in the list
                // once the item is removed: moving a from 0 to 2 in [a, b, c] gives [b, c] and
                // then [b, c, a].
                from = (uint)iValues.IndexOf(aItem);
                iValues.RemoveAt((int)from);
                iValues.Insert((int)aIndex, aItem);
            }
            foreach (var watcher in Watchers())
            {
                watcher.OrderedMove(aItem, from, aIndex);
            }
        }

        public void Remove(T aItem)
        {
            int index;
            lock (iLock)
            {
                index = iValues.IndexOf(aItem);
                // Only the first equal item is removed; an item not in the list is ignored, with
                // no callback.
                if (index < 0)
                {
                    return;
                }
                iValues.RemoveAt(index);
            }
            foreach (var watcher in Watchers())
            {
                // The index the item held before it was removed.
                watcher.OrderedRemove(aItem, (uint)index);
            }
        }

        public void AddWatcher(IOrderedWatcher<T> aWatcher)
        {
            Attach(aWatcher);
            aWatcher.OrderedOpen();
            // Indexes count up from 0 over a copy of the values, so the new watcher rebuilds the
            // list in the same order.
            uint index = 0;
            foreach (var item in Values)
            {
                aWatcher.OrderedAdd(item, index++);
            }
            aWatcher.OrderedInitialised();
        }

        public void RemoveWatcher(IOrderedWatcher<T> aWatcher)
        {
            if (Detach(aWatcher))
            {
                aWatcher.OrderedClose();
            }
        }

        protected override void Close(IOrderedWatcher<T> aWatcher)
        {
            aWatcher.OrderedClose();
        }
    }

    /// <summary>An unordered set: a new watcher gets UnorderedOpen, an UnorderedAdd per item, then UnorderedInitialised.</summary>
    public class WatchableUnordered<T> : WatchableBase<IUnorderedWatcher<T>>, IWatchableUnordered<T>
    {
        /// <summary>
        /// Duplicates are kept; guarded by iLock.
        /// </summary>
        private readonly List<T> iValues = new List<T>();

        public WatchableUnordered(IWatchableThread aThread)
            : base(aThread)
        {
        }

        public IEnumerable<T> Values
        {
            get
            {
                lock (iLock)
                {
                    return iValues.ToArray();
                }
            }
        }

        public void Add(T aItem)
        {
            lock (iLock)
            {
                // Appended without a check, so adding an item twice keeps two entries and each
                // Remove call drops one.
                iValues.Add(aItem);
            }
            foreach (var watcher in Watchers())
            {
                watcher.UnorderedAdd(aItem);
            }
        }

        public void Remove(T aItem)
        {
            lock (iLock)
            {
                // List.Remove drops the first equal item; when there is none, watchers hear
                // nothing.
                if (!iValues.Remove(aItem))
                {
                    return;
                }
            }
            foreach (var watcher in Watchers())
            {
                watcher.UnorderedRemove(aItem);
            }
        }

        public void AddWatcher(IUnorderedWatcher<T> aWatcher)
        {
            Attach(aWatcher);
            aWatcher.UnorderedOpen();
            // Iterates a copy, so items added during the replay are not sent here.
            foreach (var item in Values)
            {
                aWatcher.UnorderedAdd(item);
            }
            aWatcher.UnorderedInitialised();
        }

        public void RemoveWatcher(IUnorderedWatcher<T> aWatcher)
        {
            if (Detach(aWatcher))
            {
                aWatcher.UnorderedClose();
            }
        }

        protected override void Close(IUnorderedWatcher<T> aWatcher)
        {
            aWatcher.UnorderedClose();
        }
    }

    /// <summary>
    /// Wraps a value that may itself be null, so the holder always has an object; without an Equals
    /// override, two wrappers of one value are not equal.
    /// </summary>
    public class NeverNull<T> : INeverNull<T>
    {
        public NeverNull(T aValue)
        {
            Value = aValue;
        }

        public T Value { get; }
    }

    public class WatchableFragment<T> : IWatchableFragment<T>
    {
        public WatchableFragment(uint aIndex, IEnumerable<T> aData)
        {
            Index = aIndex;
            // The sequence is kept as given, not copied, so a lazy sequence is enumerated again
            // each time Data is read.
            Data = aData;
        }

        /// <summary>The data passed through aConvert, item by item.</summary>
        public WatchableFragment(uint aIndex, IEnumerable<T> aData, Func<T, T> aConvert)
            : this(aIndex, aData.Select(aConvert).ToList())
        {
        }

        public uint Index { get; }
        public IEnumerable<T> Data { get; }
    }
}
