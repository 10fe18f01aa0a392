#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
#pragma warning disable CS0114 // Member hides inherited member; missing new keyword
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0168 // Variable is declared but never used
namespace CyreTro.Os.JalleNex.Services
{
    /// <summary>
    /// The Media V1 service provides Peldevio services for browsing and playing media
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "11.17.6.0 (NJsonSchema v9.10.46.0 (Newtonsoft.Json v9.0.0.0))")]
    public interface IMedia
    {
        /// <summary>
        /// Returns media details [browse]
        /// </summary>
        /// <param name="playableItemIds">A list of media ids</param>
        /// <exception cref="Services.MediaServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<DataObjects.PlayableItem>> GetItemsAsync(System.Collections.Generic.IEnumerable<string> playableItemIds);
        
        /// <summary>
        /// Returns media details [browse]
        /// </summary>
        /// <param name="playableItemIds">A list of media ids</param>
        /// <returns>OK</returns>
        /// <exception cref="Services.MediaServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<DataObjects.PlayableItem>> GetItemsAsync(System.Collections.Generic.IEnumerable<string> playableItemIds, System.Threading.CancellationToken cancellationToken);
    }
}
