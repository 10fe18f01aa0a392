using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{

    /// <summary>
    /// Represents a ConfigurationValue that can take on one of a number of values. cf, a ChoiceManager
    /// These ConfigurationValues map to what devices call 'enums'
    /// </summary>
    internal class EnumConfigurationValue : ConfigurationValueBase<int>, IEnumConfigurationValue
    {

        /// <summary>
        /// Default value with which to initialise the underlying ConfigurationValue - should change as soon as the proxy gets updated
        /// </summary>
        private const int kDefaultValue = 0;

        /// <summary>
        /// Watchable allowed values
        /// </summary>
        private readonly Watchable<IReadOnlyDictionary<int, string>> watchableAllowedValues;

        /// <summary>
        /// Cache of the current allowed values, so that we're not digging several layers down into watchables for information
        /// </summary>
        private IReadOnlyDictionary<int, string> currentAllowedValues;

        #region Public Properties

        public IWatchable<IReadOnlyDictionary<int, string>> AllowedValues { get { return watchableAllowedValues; } }

        #endregion

        #region Constructors

        public EnumConfigurationValue(string id, IWatchableThread thread, meldaTo.ILog log)
            : base(id, thread, log, kDefaultValue)
        {
            this.watchableAllowedValues = new Watchable<IReadOnlyDictionary<int, string>>(thread, "AllowedValues", new Dictionary<int, string>());
        }

        #endregion

        #region Abstract ConfigurationValueBase Implementation

        /// <summary>
        /// When the proxy updates, we want to request the new keys
        /// </summary>
        protected override void OnProxyUpdated(IProxyConfigApp newProxy)
        {
            // A null proxy means no device is connected; the last allowed values stay as they were
            // until a new proxy arrives.
            if (newProxy != null)
            {
                // OnlyOnRanToCompletion means a faulted or cancelled key request leaves the
                // previous allowed values and reboot flag in place.
                GetKeys().ContinueWith(t =>
                {
                    // SingleOrDefault throws if the device reports the same key twice, which
                    // faults this continuation and skips the metadata update.
                    var keyValue = t.Result.SingleOrDefault(x => x.Key == SettingKey);
                    if (keyValue == null)
                    {
                        this.log.With("EnumConfigurationValue", "OnProxyUpdated~" + SettingKey).Write("Proxy returned no information for the given key...");
                        return;
                    }

                    this.UpdateRequiresReboot(keyValue.RequiresReboot);

                    var x = this.GenerateAllowedValues(keyValue.EnumValueMetadata);
                    this.UpdateAllowedValues(x);
                }, this.CancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
            }
        }

        protected override bool Validate(int newValue)
        {
            // Until the first key request completes, the allowed values are an empty dictionary,
            // so every value fails validation.
            return (this.currentAllowedValues != null) && this.currentAllowedValues.ContainsKey(newValue);
        }

        protected override int ParseValue(string value)
        {
            // Null, empty or unparsable text yields 0, so a parse failure cannot be told apart
            // from a genuine 0 by the return value alone.
            var currentValue = kDefaultValue;

            if (!string.IsNullOrEmpty(value))
            {
                if (!int.TryParse(value, out currentValue))
                {
                    log.With("EnumConfigurationValue", "ParseValue").Write("Failed to parse '" + value + "' into an integer");
                }
            }

            return currentValue;
        }

        protected override bool DiffValues(int currentValue, int newValue)
        {
            return currentValue != newValue;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Figures out what allowed values should be.
        /// </summary>
        /// <remarks> 
        /// v8 does not give enough information to display these in a human friendly way, we have to take a best guess.
        /// If there are only two values, and they are 0 and 1, then we assume they're disabled/enabled.
        /// Otherwise we just say 'Option: x'
        /// </remarks>
        private IReadOnlyDictionary<int, string> GenerateAllowedValues(IEnumValueMetadata enumMetadata)
        {
            Dictionary<int, string> retVal = new Dictionary<int, string>();
            var allowedValues = enumMetadata.Values;

            // if we only have two values, and they are 0 and 1
            if (allowedValues.Count() == 2 && allowedValues.Contains(0) && allowedValues.Contains(1))
            {
                retVal.Add(0, "Disabled");
                retVal.Add(1, "Enabled");
            }
            else
            {
                for (int i = 0; i < allowedValues.Count(); i++)
                {
                    var val = allowedValues.ElementAt(i);
                    var rep = string.Format("Option: {0}", val);
                    // Add throws if the metadata repeats a value, e.g. {3, 3}, faulting the
                    // continuation before the dictionary is published.
                    retVal.Add(val, rep);
                }
            }

            return retVal;
        }

        private void UpdateAllowedValues(IReadOnlyDictionary<int, string> newAllowedValues)
        {
            // The cache is set immediately so Validate sees new values at once, while watchers
            // only see them once the watchable thread runs the update.
            this.currentAllowedValues = newAllowedValues;
            this.thread.ScheduleWhenNotDisposed(this.disposeHandler, () =>
            {
                watchableAllowedValues.Update(newAllowedValues);
            });
        }

        #endregion

        #region IDisposable Implementation

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.watchableAllowedValues.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

    }

}
