/*
 * Turns string and enum device configuration values into single callbacks by converting each of
 * their three observable properties with ToObservable and combining the latest value of each. A
 * callback fires only once all three sources have produced a value, and after that on changes to
 * any of them, subject to the throttle. Both SubscribeToChanges overloads use a zero throttle, and
 * disposing the returned subscription stops further callbacks.
 */
using System;
using CyreTro.Os.App;
using teldaBex.DeviceConfiguration;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace bravarex.Core.Configuration.DeviceConfiguration.Watchers
{
    internal static class ConfigurationValueObservableExtensions
    {
        public static IDisposable SubscribeToChanges(this IStringConfigurationValue configurationValue, Action<string, int, int, bool> onChangedCallback)
        {
            // With a zero throttle, no quiet period is required before a combined value is
            // delivered.
            return configurationValue.SubscribeToChangesEvery(TimeSpan.FromMilliseconds(0), onChangedCallback);
        }


        public static IDisposable SubscribeToChangesEvery(this IStringConfigurationValue configurationValue,
            TimeSpan throttleAmount,
            Action<string, int, int, bool> onChangedCallback)
        {
            var currentValueObservations = configurationValue.CurrentValue.ToObservable();
            var boundsObservables = configurationValue.LengthBounds.ToObservable();
            var rebootRequiredObservations = configurationValue.RequiresReboot.ToObservable();

            // CombineLatest emits nothing until every source has emitted at least once, then pairs
            // each new emission with the latest of the other two. Throttle drops a record if
            // another arrives within throttleAmount: with 200 ms, changes at 0 and 100 ms yield
            // one callback near 300 ms carrying the second value.
            var subscription = currentValueObservations
                .CombineLatest(boundsObservables, rebootRequiredObservations,
                    (currentValue, bounds, reboot) =>
                    new
                    {
                        CurrentValue = currentValue,
                        Bounds = bounds,
                        RequiresReboot = reboot
                    })
                .Throttle(throttleAmount)
                .Subscribe(config =>
                {
                    // Only the two length bounds are passed on, so the callback gets plain ints
                    // rather than the bounds object.
                    var minLength = config.Bounds.MinLength;
                    var maxLength = config.Bounds.MaxLength;
                    // A null callback still creates a live subscription that simply does nothing.
                    onChangedCallback?.Invoke(config.CurrentValue, minLength, maxLength, config.RequiresReboot);
                });

            return subscription;
        }

        public static IDisposable SubscribeToChanges(this IEnumConfigurationValue configurationValue, Action<int, IReadOnlyDictionary<int, string>, bool> onChangedCallback)
        {
            return configurationValue.SubscribeToChangesEvery(TimeSpan.FromMilliseconds(0), onChangedCallback);
        }
        

        public static IDisposable SubscribeToChangesEvery(this IEnumConfigurationValue configurationValue,
            TimeSpan throttleAmount,
            Action<int, IReadOnlyDictionary<int, string>, bool> onChangedCallback)
        {
            var currentValueObservations = configurationValue.CurrentValue.ToObservable();
            var allowedValuesObservables = configurationValue.AllowedValues.ToObservable();
            var rebootRequiredObservations = configurationValue.RequiresReboot.ToObservable();

            // Same combine-then-throttle pattern as the string version, with the allowed-values
            // dictionary in place of the length bounds.
            var subscription = currentValueObservations
                .CombineLatest(allowedValuesObservables, rebootRequiredObservations,
                    (current, allowed, reboot) =>
                    new
                    {
                        CurrentValue = current,
                        AllowedValues = allowed,
                        RequiresReboot = reboot,
                    })
                .Throttle(throttleAmount)
                .Subscribe(config =>
                {
                    onChangedCallback?.Invoke(config.CurrentValue, config.AllowedValues, config.RequiresReboot);
                });

            return subscription;
        }
    }
}
