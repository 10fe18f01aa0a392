/*
 * Keeps one SourceConfigurationValue per distinct source system name that the product proxy lists,
 * and publishes them through a watchable unordered collection. UpdateProxy stores the config-app
 * proxy, passes it to every existing value and watches the product's source list. Each change to
 * that list runs UpdateSources, which drops vanished names and creates values for new ones.
 * SetSourceName and SetSourceVisibility look a source up by system name and return false for
 * unknown names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using CyreTro.Os.App;
using meldaTo;

namespace teldaBex.DeviceConfiguration.Components
{
    /// <summary>
    /// The sources the product proxy lists, each with its name ("Source.&lt;SystemName&gt;.Name") and
    /// visibility ("Source.&lt;SystemName&gt;.Visible", 0 hidden, 1 visible) settings.
    /// </summary>
    internal class SourceConfiguration : ISourceConfiguration, IDisposable
    {
        private readonly ILog log;
        private readonly IWatchableThread thread;
        /// <summary>
        /// Keyed by system name; it holds the same values as watchableSources.
        /// </summary>
        private readonly Dictionary<string, SourceConfigurationValue> sources;
        private readonly WatchableUnordered<ISourceConfigurationValue> watchableSources;
        /// <summary>
        /// Stored so that values created later by UpdateSources get the latest proxy; it may be
        /// null.
        /// </summary>
        private IProxyConfigApp proxyConfigApp;
        private IDisposable sourcesWatcher;

        public SourceConfiguration(IWatchableThread thread, ILog log)
        {
            this.log = log;
            this.thread = thread;
            sources = new Dictionary<string, SourceConfigurationValue>();
            watchableSources = new WatchableUnordered<ISourceConfigurationValue>(thread);
        }

        public IWatchableUnordered<ISourceConfigurationValue> Sources => watchableSources;

        /// <summary>
        /// Without a product proxy the known sources stay, detached from the device.
        /// </summary>
        public void UpdateProxy(IProxyProduct proxyProduct, IProxyConfigApp proxyConfigApp)
        {
            this.proxyConfigApp = proxyConfigApp;
            // The old watcher is dropped first, so only the current product's list feeds
            // UpdateSources.
            sourcesWatcher?.Dispose();
            sourcesWatcher = null;

            foreach (var source in sources.Values)
            {
                source.UpdateProxy(proxyConfigApp);
            }

            if (proxyProduct != null)
            {
                sourcesWatcher = proxyProduct.Sources.CreateWatcher(UpdateSources);
            }
        }

        public Task<bool> SetSourceName(string sourceSystemName, string newSourceName)
        {
            return sources.TryGetValue(sourceSystemName, out var source) ? source.NameValue.CommitChange(newSourceName) : Task.FromResult(false);
        }

        public Task<bool> SetSourceVisibility(string sourceSystemName, bool isSourceVisible)
        {
            // Visibility is stored as 1 for visible and 0 for hidden.
            return sources.TryGetValue(sourceSystemName, out var source) ? source.VisibilityValue.CommitChange(isSourceVisible ? 1 : 0) : Task.FromResult(false);
        }

        private void UpdateSources(IEnumerable<ITopologySource> productSources)
        {
            // Sources with a null or empty system name are skipped, and for a repeated name the
            // first one wins. E.g. two "Radio" entries yield one value with the first entry's
            // type.
            var current = productSources.Where(s => !string.IsNullOrEmpty(s.SystemName)).GroupBy(s => s.SystemName).ToDictionary(g => g.Key, g => g.First());

            // ToArray takes a copy of the keys, so the dictionary can be changed inside the loop.
            // Each value leaves the watchable collection before it is disposed.
            foreach (var gone in sources.Keys.Where(k => !current.ContainsKey(k)).ToArray())
            {
                watchableSources.Remove(sources[gone]);
                sources[gone].Dispose();
                sources.Remove(gone);
            }

            // A name already present keeps its existing value, so its SourceType stays what it was
            // at creation even if the listed type changes.
            foreach (var source in current.Values.Where(s => !sources.ContainsKey(s.SystemName)))
            {
                var value = new SourceConfigurationValue(source.Type, source.SystemName, thread, log);
                value.UpdateProxy(proxyConfigApp);
                sources.Add(source.SystemName, value);
                watchableSources.Add(value);
            }
        }

        public void Dispose()
        {
            // The list watcher goes first, so no UpdateSources call runs against values that are
            // being disposed.
            sourcesWatcher?.Dispose();
            watchableSources.Dispose();
            foreach (var source in sources.Values)
            {
                source.Dispose();
            }
            sources.Clear();
        }
    }

    /// <summary>
    /// Holds the name and visibility settings of one source, keyed by its system name; e.g. "HDMI"
    /// gives "Source.HDMI.Name" and "Source.HDMI.Visible".
    /// </summary>
    internal class SourceConfigurationValue : ISourceConfigurationValue, IDisposable
    {
        public SourceConfigurationValue(string sourceType, string sourceSystemName, IWatchableThread thread, ILog log)
        {
            SourceType = sourceType;
            SourceSystemName = sourceSystemName;
            NameValue = new StringConfigurationValue("Source." + sourceSystemName + ".Name", thread, log);
            VisibilityValue = new EnumConfigurationValue("Source." + sourceSystemName + ".Visible", thread, log);
        }

        public string SourceType { get; }
        public string SourceSystemName { get; }
        public StringConfigurationValue NameValue { get; }
        public EnumConfigurationValue VisibilityValue { get; }
        /// <summary>
        /// Interface views of the concrete values; SourceConfiguration uses the concrete ones to
        /// call CommitChange.
        /// </summary>
        public IStringConfigurationValue Name => NameValue;
        public IEnumConfigurationValue Visibility => VisibilityValue;

        public void UpdateProxy(IProxyConfigApp proxyConfigApp)
        {
            NameValue.UpdateProxy(proxyConfigApp);
            VisibilityValue.UpdateProxy(proxyConfigApp);
        }

        public void Dispose()
        {
            NameValue.Dispose();
            VisibilityValue.Dispose();
        }
    }
}
