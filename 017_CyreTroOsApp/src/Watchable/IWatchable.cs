using System;
using System.Collections.Generic;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>The thread all watchable state is read, updated and reported on.</summary>
    public interface IWatchableThread
    {
        void Assert();
        void Schedule(Action aAction);
        void Execute(Action aAction);
    }

    public interface IWatcher<T>
    {
        void ItemOpen(string aId, T aValue);
        void ItemUpdate(string aId, T aValue, T aPrevious);
        void ItemClose(string aId, T aValue);
    }

    public interface IWatchable<T> : IWatchableThread
    {
        T Value { get; }
        void AddWatcher(IWatcher<T> aWatcher);
        void RemoveWatcher(IWatcher<T> aWatcher);
    }

    public interface IOrderedWatcher<T>
    {
        void OrderedOpen();
        void OrderedInitialised();
        void OrderedClose();
        void OrderedAdd(T aItem, uint aIndex);
        void OrderedMove(T aItem, uint aFrom, uint aTo);
        void OrderedRemove(T aItem, uint aIndex);
    }

    public interface IWatchableOrdered<T> : IWatchableThread
    {
        IEnumerable<T> Values { get; }
        void AddWatcher(IOrderedWatcher<T> aWatcher);
        void RemoveWatcher(IOrderedWatcher<T> aWatcher);
    }

    public interface IUnorderedWatcher<T>
    {
        void UnorderedOpen();
        void UnorderedInitialised();
        void UnorderedClose();
        void UnorderedAdd(T aItem);
        void UnorderedRemove(T aItem);
    }

    public interface IWatchableUnordered<T> : IWatchableThread
    {
        IEnumerable<T> Values { get; }
        void AddWatcher(IUnorderedWatcher<T> aWatcher);
        void RemoveWatcher(IUnorderedWatcher<T> aWatcher);
    }

    /// <summary>A wrapper that is itself never null, so watchers get an object even when Value is null.</summary>
    public interface INeverNull<T>
    {
        T Value { get; }
    }

    public interface IWatchableFragment<T>
    {
        uint Index { get; }
        IEnumerable<T> Data { get; }
    }

    /// <summary>A fixed view of Total items, read a fragment at a time; Alpha is the optional alphabetic index map.</summary>
    public interface IWatchableSnapshot<T>
    {
        uint Total { get; }
        IEnumerable<uint> Alpha { get; }
        void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<T>> aCallback);
    }
}
