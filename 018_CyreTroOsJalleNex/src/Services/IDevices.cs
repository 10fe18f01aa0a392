#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
#pragma warning disable CS0114 // Member hides inherited member; missing new keyword
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0168 // Variable is declared but never used
namespace CyreTro.Os.JalleNex.Services
{
    /// <summary>
    /// The Devices V1 service provides access to all devices [dev]
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "11.17.6.0 (NJsonSchema v9.10.46.0 (Newtonsoft.Json v9.0.0.0))")]
    public interface IDevices
    {
        /// <summary>
        /// Returns a list of all registered devices [dev]
        /// </summary>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<DataObjects.AssociatedDevice>> GetAsync();
        
        /// <summary>
        /// Returns a list of all registered devices [dev]
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<DataObjects.AssociatedDevice>> GetAsync(System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Returns device information [dev]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <exception cref="Services.DevicesServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.AssociatedDevice> GetAsync(string id);
        
        /// <summary>
        /// Returns device information [dev]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.DevicesServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.AssociatedDevice> GetAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Gets the standby state for a device [dev]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <exception cref="Services.DevicesServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<bool> GetStandbyAsync(string id);
        
        /// <summary>
        /// Gets the standby state for a device [dev]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.DevicesServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<bool> GetStandbyAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Hardware standby a device [dev]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <exception cref="Services.DevicesServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetStandbyAsync(string id);
        
        /// <summary>
        /// Hardware standby a device [dev]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.DevicesServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetStandbyAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Hardware unstandby a device [dev]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <exception cref="Services.DevicesServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteStandbyAsync(string id);
        
        /// <summary>
        /// Hardware unstandby a device [dev]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.DevicesServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteStandbyAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Reboot a device [dev]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <exception cref="Services.DevicesServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task CreateRebootAsync(string id);
        
        /// <summary>
        /// Reboot a device [dev]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.DevicesServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task CreateRebootAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Returns the configuration of a device [dev]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <exception cref="Services.DevicesServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.DeviceConfiguration> GetConfigurationAsync(string id);
        
        /// <summary>
        /// Returns the configuration of a device [dev]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.DevicesServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.DeviceConfiguration> GetConfigurationAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Sets a configuration value for a device [dev]
        /// </summary>
        /// <exception cref="Services.DevicesServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.DeviceConfigurationSummary> SetConfigurationAsync(string id, string key, DataObjects.DeviceConfigurationValue body);
        
        /// <summary>
        /// Sets a configuration value for a device [dev]
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="Services.DevicesServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.DeviceConfigurationSummary> SetConfigurationAsync(string id, string key, DataObjects.DeviceConfigurationValue body, System.Threading.CancellationToken cancellationToken);
        
        /// <exception cref="Services.DevicesServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.AssociatedDevice> GetDevicesAsync(DataObjects.Category category, string serialNumber);
        
        /// <returns>OK</returns>
        /// <exception cref="Services.DevicesServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.AssociatedDevice> GetDevicesAsync(DataObjects.Category category, string serialNumber, System.Threading.CancellationToken cancellationToken);
        
        /// <exception cref="Services.DevicesServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteDevicesAsync(DataObjects.Category2 category, string serialNumber);
        
        /// <returns>OK</returns>
        /// <exception cref="Services.DevicesServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteDevicesAsync(DataObjects.Category2 category, string serialNumber, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="category">
        /// The category of ownership 
        /// <br/>e.g. 'user'
        /// </param>
        /// <param name="serialNumber">
        /// A stable per-device serial number assigned at manufacture 
        /// <br/>e.g. 'KDS-0004039-LWY4'
        /// </param>
        /// <param name="body">ProofOfLocality</param>
        /// <exception cref="Services.DevicesServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.AssociatedDevice> CreateDevicesAsync(DataObjects.Category3 category, string serialNumber, DataObjects.ProofOfLocality body);
        
        /// <param name="category">
        /// The category of ownership 
        /// <br/>e.g. 'user'
        /// </param>
        /// <param name="serialNumber">
        /// A stable per-device serial number assigned at manufacture 
        /// <br/>e.g. 'KDS-0004039-LWY4'
        /// </param>
        /// <param name="body">ProofOfLocality</param>
        /// <returns>OK</returns>
        /// <exception cref="Services.DevicesServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.AssociatedDevice> CreateDevicesAsync(DataObjects.Category3 category, string serialNumber, DataObjects.ProofOfLocality body, System.Threading.CancellationToken cancellationToken);
    }
}
