/*
 * Adapts ordered watcher callbacks for proxy media endpoints into two delegates supplied at
 * construction: an added item goes to onAdded and a removed one to onRemoved, with the index
 * dropped.
 */
using System;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.Store.Watchers
{
    class MediaServerWatcher : IOrderedWatcher<IProxyMediaEndpoint>
    {
        private Action<IProxyMediaEndpoint> onAdded;
        private Action<IProxyMediaEndpoint> onRemoved;

        public MediaServerWatcher(Action<IProxyMediaEndpoint> onAdded, Action<IProxyMediaEndpoint> onRemoved)
        {
            this.onAdded = onAdded;
            this.onRemoved = onRemoved;
        }

        /// <summary>
        /// Open, initialised, close and move events are ignored, so reordering is never reported to
        /// the delegates.
        /// </summary>
        public void OrderedOpen()
        {
            
        }

        public void OrderedInitialised()
        {
            
        }

        public void OrderedClose()
        {
            
        }

        public void OrderedAdd(IProxyMediaEndpoint item, uint index)
        {
            onAdded(item);  
        }

        public void OrderedMove(IProxyMediaEndpoint item, uint from, uint to)
        {
            
        }

        public void OrderedRemove(IProxyMediaEndpoint item, uint index)
        {
            onRemoved(item);
        }
    }
}
