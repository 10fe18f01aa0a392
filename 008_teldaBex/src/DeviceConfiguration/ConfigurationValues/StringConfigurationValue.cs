/*
 * Keeps a string setting in step with the device proxy: when a proxy arrives it fetches the keys,
 * picks the entry for SettingKey, records whether changes need a reboot and turns its length
 * metadata into bounds. Those bounds are cached for Validate and published through the
 * LengthBounds watchable on the watchable thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{

    /// <summary>
    /// ConfigurationValues which take string values.
    /// </summary>
    internal class StringConfigurationValue : ConfigurationValueBase<string>, IStringConfigurationValue
    {

        /// <summary>
        /// Default value with which to initialise the underlying ConfigurationValue - should change as soon as the proxy gets updated
        /// </summary>
        private const string kDefaultValue = "";

        /// <summary>
        /// Watchable string bounds
        /// </summary>
        private readonly Watchable<IStringBounds> watchableBounds;

        /// <summary>
        /// Current bounds - just a cache so we're not digging into watchables all the time.
        /// </summary>
        private IStringBounds currentBounds;

        #region Public Properties

        public IWatchable<IStringBounds> LengthBounds { get { return watchableBounds; } }

        #endregion

        #region Constructors

        public StringConfigurationValue(string id, IWatchableThread thread, meldaTo.ILog log)
            : base(id, thread, log, kDefaultValue)
        {
            this.watchableBounds = new Watchable<IStringBounds>(thread, "Bounds", new StringBounds());
        }

        #endregion

        #region Abstract ConfigurationValueBase Implementation

        /// <summary>
        /// When the proxy updates, we want to request the new keys
        /// </summary>
        protected override void OnProxyUpdated(IProxyConfigApp newProxy)
        {
            if (newProxy != null)
            {
                // The continuation runs only if GetKeys completes successfully, so a faulted or
                // cancelled fetch leaves the old bounds in place; SingleOrDefault throws if more
                // than one entry carries SettingKey.
                GetKeys().ContinueWith(t =>
                {
                    var keyValue = t.Result.SingleOrDefault(x => x.Key == SettingKey);
                    if (keyValue == null)
                    {
                        this.log.With("StringConfigurationValue", "OnProxyUpdated~" + SettingKey).Write("Proxy returned no information for the given key...");
                        return;
                    }

                    this.UpdateRequiresReboot(keyValue.RequiresReboot);

                    var x = new StringBounds()
                    {
                        MinLength = keyValue.StringValueMetadata.MinLength,
                        MaxLength = keyValue.StringValueMetadata.MaxLength,
                    };

                    this.UpdateBounds(x);
                }, this.CancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
            }
        }

        protected override bool Validate(string newValue)
        {
            // Null, empty and whitespace-only strings fail even when MinLength is 0.
            if (string.IsNullOrWhiteSpace(newValue))
            {
                return false;
            }

            // Until a proxy update has set bounds, currentBounds is null and every value is
            // rejected.
            if (this.currentBounds == null)
            {
                return false;
            }

            // Bounds are inclusive: with MinLength 3 and MaxLength 10, "abcd" (length 4) passes,
            // "ab" fails on this check and a 12-character string fails on the next.
            if (newValue.Length < this.currentBounds.MinLength)
            {
                return false;
            }

            if (newValue.Length > this.currentBounds.MaxLength)
            {
                return false;
            }

            return true;
        }

        protected override string ParseValue(string value)
        {
            // No conversion is needed; the raw string, null included, is the value.
            return value;
        }

        protected override bool DiffValues(string currentValue, string newValue)
        {
            return currentValue != newValue;
        }

        #endregion

        #region Private Methods

        private void UpdateBounds(IStringBounds newBounds)
        {
            // The cache is set at once on the calling thread, while the watchable is updated later
            // on the watchable thread and skipped after disposal.
            this.currentBounds = newBounds;
            this.thread.ScheduleWhenNotDisposed(this.disposeHandler, () =>
            {
                this.watchableBounds.Update(newBounds);
            });
        }

        #endregion

        #region IDisposable Implementation

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the watchable is released here; base disposal follows in every case.
                this.watchableBounds.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }

    /// <summary>
    /// Simple class to hold string meta-data
    /// </summary>
    internal class StringBounds : IStringBounds
    {
        public int MinLength { get; set; }
        
        /// <summary>
        /// Defaults of 0 and int.MaxValue accept any length until metadata replaces them.
        /// </summary>
        public int MaxLength { get; set; } = int.MaxValue;
    }

}
