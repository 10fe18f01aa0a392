/*
 * Tracks the external sources of a configurable device and reports each one's name and visibility
 * settings to a change delegate. On construction it schedules its own registration as a watcher of
 * the device's source collection on the given thread, after which the collection calls
 * UnorderedAdd and UnorderedRemove. Each added source that passes ShouldWatchSource gets a pair of
 * subscriptions, kept in a dictionary keyed by the source, and the delegate is told of each add,
 * each remove and the new source count. Dispose unregisters on the thread, then ends every stored
 * subscription.
 */
using teldaBex.DeviceConfiguration;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

namespace bravarex.Core.Configuration.DeviceConfiguration.Watchers
{
    internal class SourceConfigurationWatcher : IUnorderedWatcher<ISourceConfigurationValue>, IDisposable
    {
        internal interface IChangeDelegate
        {
            void OnNumberOfSourcesChanged(int sourceCount);

            void OnSourceAdded(string systemName, string type);
            void OnSourceRemoved(string systemName);

            void OnSourceNameConfigurationChanged(string systemName, string type, string currentName, int minLength, int maxLength, bool requiresReboot);
            void OnSourceVisibilityConfigurationChanged(string systemName, string type, int currentValue, IReadOnlyList<int> allowedValues, bool requiresReboot);
        }

        private readonly IWatchableThread thread;
        private readonly IConfigurableDevice device;
        private readonly IChangeDelegate changeDelegate;

        /// <summary>
        /// Holds the name and visibility subscriptions of each tracked source; its Count is the
        /// source count sent to the delegate, so sources that fail the filter are never counted.
        /// </summary>
        private readonly Dictionary<ISourceConfigurationValue, CompositeDisposable> watcherLookup;

        /// <summary>
        /// Set only after the scheduled registration has run, so StopWatching removes the watcher
        /// only if it was actually added.
        /// </summary>
        private bool isWatching;

        public SourceConfigurationWatcher(IConfigurableDevice device, IWatchableThread thread, IChangeDelegate changeDelegate)
        {
            this.thread = thread;
            this.device = device;
            Do.Assert(changeDelegate != null, "Change delegate can't be null");
            this.changeDelegate = changeDelegate;

            watcherLookup = new Dictionary<ISourceConfigurationValue, CompositeDisposable>();

            StartWatching();
        }


        public void UnorderedOpen()
        {

        }


        public void UnorderedInitialised()
        {
        }


        public void UnorderedClose()
        {
        }


        public void UnorderedAdd(ISourceConfigurationValue item)
        {
            // Sources that are not external are skipped here, and since they never enter the
            // dictionary, UnorderedRemove ignores them later as well.
            if (ShouldWatchSource(item))
            {
                CompositeDisposable watchers = new CompositeDisposable();

                watchers.Add(item.Name.SubscribeToChanges(
                    (current, min, max, reboot) =>
                    {
                        changeDelegate.OnSourceNameConfigurationChanged(item.SourceSystemName, item.SourceType, current, min, max, reboot);
                    }));

                watchers.Add(item.Visibility.SubscribeToChanges(
                    (current, options, reboot) =>
                    {
                        // The allowed visibility values are the keys of the options map, copied
                        // into an array.
                        changeDelegate.OnSourceVisibilityConfigurationChanged(item.SourceSystemName, item.SourceType, current, options.Keys.ToArray(), reboot);
                    }));


                // Dictionary.Add throws if the same item is added twice.
                watcherLookup.Add(item, watchers);

                // The count goes first: adding the first external source reports 1 and then the
                // added source, while a removal reports in the reverse order.
                changeDelegate.OnNumberOfSourcesChanged(watcherLookup.Count);
                changeDelegate.OnSourceAdded(item.SourceSystemName, item.SourceType);
            }
        }


        public void UnorderedRemove(ISourceConfigurationValue item)
        {
            if (watcherLookup.ContainsKey(item))
            {
                watcherLookup[item].Dispose();
                watcherLookup.Remove(item);
                changeDelegate.OnSourceRemoved(item.SourceSystemName);
                changeDelegate.OnNumberOfSourcesChanged(watcherLookup.Count);
            }
        }

        private void StartWatching()
        {
            thread.Schedule(() =>
            {
                device.Sources.AddWatcher(this);
                isWatching = true;
            });
        }

        private void StopWatching()
        {
            thread.Execute(() =>
            {
                if (isWatching)
                {
                    device.Sources.RemoveWatcher(this);
                    isWatching = false;
                }
            });
        }

        internal static bool ShouldWatchSource(ISourceConfigurationValue sourceConfigurationValue)
        {
            return SourceExtensions.IsSourceExternal(sourceConfigurationValue.SourceType);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopWatching();

                foreach (var sourceWatchers in watcherLookup.Values)
                {
                    sourceWatchers.Dispose();
                }

                watcherLookup.Clear();
            }
        }
    }
}
