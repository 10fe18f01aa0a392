#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
#pragma warning disable CS0114 // Member hides inherited member; missing new keyword
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0168 // Variable is declared but never used
namespace CyreTro.Os.JalleNex.Services
{
    /// <summary>
    /// The Playlists V2 service provides Peldevio services for managing playlists
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "11.17.6.0 (NJsonSchema v9.10.46.0 (Newtonsoft.Json v9.0.0.0))")]
    public interface IPlaylists
    {
        /// <summary>
        /// Returns a list of playlists
        /// </summary>
        /// <param name="sortBy">
        /// How to sort the playlists that are returned 
        /// <br/>e.g. 'lastUpdated'
        /// </param>
        /// <param name="includeOnly">
        /// A list of playlist ids to include in the results 
        /// <br/>e.g. '2ead5150-ce1b-11e5-abbd-0002a5d5c51b,7f112060-ce20-11e5-9ff5-0002a5d5c51b'
        /// </param>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<DataObjects.PlaylistSummary>> GetAsync(DataObjects.SortBy? sortBy, DataObjects.IncludeOnly? includeOnly);
        
        /// <summary>
        /// Returns a list of playlists
        /// </summary>
        /// <param name="sortBy">
        /// How to sort the playlists that are returned 
        /// <br/>e.g. 'lastUpdated'
        /// </param>
        /// <param name="includeOnly">
        /// A list of playlist ids to include in the results 
        /// <br/>e.g. '2ead5150-ce1b-11e5-abbd-0002a5d5c51b,7f112060-ce20-11e5-9ff5-0002a5d5c51b'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<DataObjects.PlaylistSummary>> GetAsync(DataObjects.SortBy? sortBy, DataObjects.IncludeOnly? includeOnly, System.Threading.CancellationToken cancellationToken);
        
        /// <exception cref="Services.PlaylistsServiceException">Playlist created</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistSummary> CreateAsync(System.Collections.Generic.IEnumerable<DataObjects.PlayableItem> body, string name);
        
        /// <returns>Playlist created</returns>
        /// <exception cref="Services.PlaylistsServiceException">Playlist created</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistSummary> CreateAsync(System.Collections.Generic.IEnumerable<DataObjects.PlayableItem> body, string name, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. '3'
        /// </param>
        /// <param name="name">
        /// The new playlist name 
        /// <br/>e.g. 'My Sample Playlist.m3u'
        /// </param>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<DataObjects.PlaylistSummary>> UpdateAsync(string id, string name);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. '3'
        /// </param>
        /// <param name="name">
        /// The new playlist name 
        /// <br/>e.g. 'My Sample Playlist.m3u'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<DataObjects.PlaylistSummary>> UpdateAsync(string id, string name, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. 'media:playlist:20993012-0f8f-415d-9109-d57b35564a7d'
        /// </param>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistSummary> GetAsync(string id);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. 'media:playlist:20993012-0f8f-415d-9109-d57b35564a7d'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistSummary> GetAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. 'media:playlist:20993012-0f8f-415d-9109-d57b35564a7d'
        /// </param>
        /// <param name="version">
        /// The playlist version 
        /// <br/>e.g. '2000'
        /// </param>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistSummary> GetAsync(string id, string version);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. 'media:playlist:20993012-0f8f-415d-9109-d57b35564a7d'
        /// </param>
        /// <param name="version">
        /// The playlist version 
        /// <br/>e.g. '2000'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistSummary> GetAsync(string id, string version, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. 'media:playlist:20993012-0f8f-415d-9109-d57b35564a7d'
        /// </param>
        /// <param name="version">
        /// A version identifier 
        /// <br/>e.g. '9001'
        /// </param>
        /// <exception cref="Services.PlaylistsServiceException">Deleted</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteAsync(string id, string version);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. 'media:playlist:20993012-0f8f-415d-9109-d57b35564a7d'
        /// </param>
        /// <param name="version">
        /// A version identifier 
        /// <br/>e.g. '9001'
        /// </param>
        /// <returns>Deleted</returns>
        /// <exception cref="Services.PlaylistsServiceException">Deleted</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteAsync(string id, string version, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. '3'
        /// </param>
        /// <param name="version">
        /// A version identifier 
        /// <br/>e.g. '9001'
        /// </param>
        /// <param name="indexes">The list of playlist items that need to be moved to specific index</param>
        /// <param name="afterIndex">index after which to insert the target items</param>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistSummary> SetItemsAsync(string id, string version, System.Collections.Generic.IEnumerable<int> indexes, int afterIndex);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. '3'
        /// </param>
        /// <param name="version">
        /// A version identifier 
        /// <br/>e.g. '9001'
        /// </param>
        /// <param name="indexes">The list of playlist items that need to be moved to specific index</param>
        /// <param name="afterIndex">index after which to insert the target items</param>
        /// <returns>OK</returns>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistSummary> SetItemsAsync(string id, string version, System.Collections.Generic.IEnumerable<int> indexes, int afterIndex, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. 'media:playlist:20993012-0f8f-415d-9109-d57b35564a7d'
        /// </param>
        /// <param name="version">
        /// The playlist version 
        /// <br/>e.g. '4999'
        /// </param>
        /// <param name="afterIndex">Index after which to add items.  If not specified, items will be added at end of playlist</param>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistSummary> CreateItemsAsync(string id, string version, int? afterIndex, System.Collections.Generic.IEnumerable<DataObjects.PlayableItem> body);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. 'media:playlist:20993012-0f8f-415d-9109-d57b35564a7d'
        /// </param>
        /// <param name="version">
        /// The playlist version 
        /// <br/>e.g. '4999'
        /// </param>
        /// <param name="afterIndex">Index after which to add items.  If not specified, items will be added at end of playlist</param>
        /// <returns>OK</returns>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistSummary> CreateItemsAsync(string id, string version, int? afterIndex, System.Collections.Generic.IEnumerable<DataObjects.PlayableItem> body, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. 'media:playlist:20993012-0f8f-415d-9109-d57b35564a7d'
        /// </param>
        /// <param name="version">
        /// The playlist version 
        /// <br/>e.g. '4999'
        /// </param>
        /// <param name="startIndex">Start index of playlist items to get (0-based).  If not specified then items will be returned from the start</param>
        /// <param name="count">Number of playlist items to return.  If not specified all items from the specified startIndex will be returned</param>
        /// <param name="format">The format of the playlist items 
        /// <br/>e.g. 'Summary'
        /// </param>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistWindow> GetItemsAsync(string id, string version, int? startIndex, int? count, DataObjects.Format? format);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. 'media:playlist:20993012-0f8f-415d-9109-d57b35564a7d'
        /// </param>
        /// <param name="version">
        /// The playlist version 
        /// <br/>e.g. '4999'
        /// </param>
        /// <param name="startIndex">Start index of playlist items to get (0-based).  If not specified then items will be returned from the start</param>
        /// <param name="count">Number of playlist items to return.  If not specified all items from the specified startIndex will be returned</param>
        /// <param name="format">The format of the playlist items 
        /// <br/>e.g. 'Summary'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistWindow> GetItemsAsync(string id, string version, int? startIndex, int? count, DataObjects.Format? format, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. '3'
        /// </param>
        /// <param name="version">
        /// The playlist version 
        /// <br/>e.g. '4999'
        /// </param>
        /// <param name="indexes">The indexes of playlist items to remove (0-based)</param>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistSummary> DeleteItemsAsync(string id, string version, System.Collections.Generic.IEnumerable<int> indexes);
        
        /// <param name="id">
        /// The identifier of the playlist 
        /// <br/>e.g. '3'
        /// </param>
        /// <param name="version">
        /// The playlist version 
        /// <br/>e.g. '4999'
        /// </param>
        /// <param name="indexes">The indexes of playlist items to remove (0-based)</param>
        /// <returns>OK</returns>
        /// <exception cref="Services.PlaylistsServiceException">OK</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.PlaylistSummary> DeleteItemsAsync(string id, string version, System.Collections.Generic.IEnumerable<int> indexes, System.Threading.CancellationToken cancellationToken);
    }
}
