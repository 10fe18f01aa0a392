/*
 * Public component for a device's input sources: an unordered watchable collection of per-source
 * settings, and asynchronous setters that pick a source by its system name and report success as a
 * bool.
 */
using System.Threading.Tasks;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.Components
{
    public interface ISourceConfiguration
    {
        IWatchableUnordered<ISourceConfigurationValue> Sources { get; }

        Task<bool> SetSourceName(string sourceSystemName, string newSourceName);
        Task<bool> SetSourceVisibility(string sourceSystemName, bool isSourceVisible);
    }
}
