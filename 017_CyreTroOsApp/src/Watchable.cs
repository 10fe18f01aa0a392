using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A helper class to put inside a using statement, which causes a Watchable to have a certain action
    /// when a Watchable gets each value in the watchable's lifetime
    /// </summary>
    public class Binding<T> : IWatcher<T>, IDisposable
    {
        IWatchable<T> iWatchable;
        Action<T> iAction;

        /// <summary>
        /// Constructor for making a binding
        /// </summary>
        /// <param name="aWatchable">The Watchable object</param>
        /// <param name="aAction">The Action that should be taken when an item is received. 
        /// The Action takes one argument; T, the type being Watched</param>
        public Binding(IWatchable<T> aWatchable, Action<T> aAction)
        {
            iAction = aAction;
            this.iWatchable = aWatchable;
            // Registers itself as soon as it is built. Callbacks may start before the constructor
            // returns, so iAction is set first.
            iWatchable.AddWatcher(this);
        }

        /// <summary>
        /// Will be do nothing on close
        /// </summary>
        public void ItemClose(string aId, T aValue)
        {
        }

        /// <summary>
        /// Will perform the action on open
        /// </summary>
        public void ItemOpen(string aId, T aValue)
        {
            iAction(aValue);
        }

        /// <summary>
        /// Will perform the action on an update
        /// </summary>
        public void ItemUpdate(string aId, T aValue, T aPreviousValue)
        {
            iAction(aValue);
        }

        /// <summary>
        /// Will remove the binding
        /// </summary>
        public void Dispose()
        {
            iWatchable.RemoveWatcher(this);
        }
    }

    /// <summary>
    /// Provides a simple, thread-safe token tracker. The CancellationSource objects are populated automatically and can be disposed,
    /// cancelled, or removed
    /// </summary>
    /// <typeparam name="T">The key type</typeparam>
    public class CancellationTokenTracker<T> : IDisposable
    {
        private readonly Dictionary<T, System.Threading.CancellationTokenSource> trackedTokens;
        private Boolean disposed;

        public CancellationTokenTracker()
        {
            trackedTokens = new Dictionary<T, System.Threading.CancellationTokenSource>();
        }

        /// <summary>
        /// Asserts that the tracker is not disposed and that the key is new. A duplicate key throws
        /// instead of replacing the existing source.
        /// </summary>
        public System.Threading.CancellationToken Register(T key)
        {
            lock (trackedTokens)
            {
                Do.Assert(!disposed);
                Do.Assert(!trackedTokens.ContainsKey(key));
                System.Threading.CancellationTokenSource src = new System.Threading.CancellationTokenSource();
                trackedTokens[key] = src;
                return src.Token;
            }
        }

        public Boolean TryRemove(T key, Boolean cancel)
        {
            System.Threading.CancellationTokenSource cts = null;
            lock (trackedTokens)
            {
                Do.Assert(!disposed);
                if (trackedTokens.ContainsKey(key))
                {
                    cts = trackedTokens[key];
                    trackedTokens.Remove(key);
                }
            }

            // Cancel and dispose run outside the lock, so cancellation callbacks cannot run while
            // the lock is held.
            if (cts != null)
            {
                if (cancel)
                {
                    cts.Cancel();
                }
                cts.Dispose();
                return true;
            }
            return false;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// A second Dispose throws. Every remaining source is cancelled, then disposed, after the
        /// lock is released.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            System.Threading.CancellationTokenSource[] toCancel;
            lock (trackedTokens)
            {
                Do.Assert(!disposed);
                disposed = true;
                toCancel = trackedTokens.Values.ToArray();
                trackedTokens.Clear();
            }
            foreach (var cts in toCancel)
            {
                cts.Cancel();
                cts.Dispose();
            }
        }

        #endregion
    }

    public class ContentCollectionInfo
    {
        public ContentCollectionInfo(String title, EEndpointSectionContentType contentType, ITag tag)
        {
            Title = title;
            ContentType = contentType;
            Tag = tag;
        }

        public String Title { get; private set; }
        public EEndpointSectionContentType ContentType { get; private set; }
        public ITag Tag { get; private set; }
    }
}
