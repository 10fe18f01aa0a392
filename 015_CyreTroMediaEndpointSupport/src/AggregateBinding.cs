/*
 * Combines several watchables into one notification: each watchable gets its own Binding whose
 * callback ignores the new value and calls the single shared action. With a null or empty
 * sequence, the action instead runs once from the constructor. Disposing releases every binding
 * and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public class AggregateBinding<T> : IDisposable
    {
        private readonly Action iUpdated;
        private readonly List<Binding<T>> iBindings;

        public AggregateBinding(IEnumerable<IWatchable<T>> aWatchables, Action aUpdated)
        {
            iUpdated = aUpdated;
            iBindings = new List<Binding<T>>();
            // Count() enumerates the sequence once here, and the foreach below enumerates it
            // again.
            if (aWatchables != null && aWatchables.Count() > 0)
            {
                foreach (var watcher in aWatchables)
                {
                    iBindings.Add(new Binding<T>(watcher, v =>
                    {
                        iUpdated();
                    }));
                }
            }
            else
            {
                iUpdated();
            }
        }

        public void Dispose()
        {
            foreach (var watcher in iBindings)
            {
                watcher.Dispose();
            }
            iBindings.Clear();
        }
    }
}
