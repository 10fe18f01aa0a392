/*
 * Setting whose current value is an int, published with a watchable map from allowed ints to their
 * labels.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    public interface IEnumConfigurationValue : IConfigurationValue<int>
    {
        IWatchable<IReadOnlyDictionary<int, string>> AllowedValues { get; } 
    }
}
