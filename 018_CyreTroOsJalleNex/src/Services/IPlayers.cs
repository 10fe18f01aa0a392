#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
#pragma warning disable CS0114 // Member hides inherited member; missing new keyword
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0168 // Variable is declared but never used
namespace CyreTro.Os.JalleNex.Services
{
    /// <summary>
    /// The Player V2 service provides Peldevio services for controlling media playback
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "11.17.6.0 (NJsonSchema v9.10.46.0 (Newtonsoft.Json v9.0.0.0))")]
    public interface IPlayers
    {
        /// <summary>
        /// Returns a list of all media players [players]
        /// </summary>
        /// <exception cref="Services.PlayerServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<DataObjects.Player>> GetAsync();
        
        /// <summary>
        /// Returns a list of all media players [players]
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="Services.PlayerServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<DataObjects.Player>> GetAsync(System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Get a media player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.Player> GetAsync(string id);
        
        /// <summary>
        /// Get a media player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.PlayerServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<DataObjects.Player> GetAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Sets the source of a media player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="sourceId">b968e372-83c7-49c2-8ec8-1fc6feefb6f7</param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetSourceAsync(string id, string sourceId);
        
        /// <summary>
        /// Sets the source of a media player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="sourceId">b968e372-83c7-49c2-8ec8-1fc6feefb6f7</param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetSourceAsync(string id, string sourceId, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Play on a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="uri">
        /// The uri of the item to play 
        /// <br/>e.g. 'UPnP%3A%2F%2FcfbfdefbfbefALLzUUzycurzzzz49_9zCue%2Fhttp%253a%252f%252f10.0.0.3%253a8081%252f8f9da1220a76485813cbbde1f3898421.mp3'
        /// </param>
        /// <param name="title">
        /// The title of the item to play 
        /// <br/>e.g. 'Now We&#39;ve Lost Dolores - Hope'
        /// </param>
        /// <param name="artwork">
        /// The uri of the artwork for the item to play 
        /// <br/>e.g. 'https%3a%2f%2fimages.native-instruments.com%2fimages%2fproducts%2f9053%2fstill_138279843.jpeg'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetPlayAsync(string id, string uri, string title, string artwork, DataObjects.PlayableItem body);
        
        /// <summary>
        /// Play on a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="uri">
        /// The uri of the item to play 
        /// <br/>e.g. 'UPnP%3A%2F%2FcfbfdefbfbefALLzUUzycurzzzz49_9zCue%2Fhttp%253a%252f%252f10.0.0.3%253a8081%252f8f9da1220a76485813cbbde1f3898421.mp3'
        /// </param>
        /// <param name="title">
        /// The title of the item to play 
        /// <br/>e.g. 'Now We&#39;ve Lost Dolores - Hope'
        /// </param>
        /// <param name="artwork">
        /// The uri of the artwork for the item to play 
        /// <br/>e.g. 'https%3a%2f%2fimages.native-instruments.com%2fimages%2fproducts%2f9053%2fstill_138279843.jpeg'
        /// </param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetPlayAsync(string id, string uri, string title, string artwork, DataObjects.PlayableItem body, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Pause a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetPauseAsync(string id);
        
        /// <summary>
        /// Pause a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetPauseAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Stop playback on a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetStopAsync(string id);
        
        /// <summary>
        /// Stop playback on a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetStopAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Seek to a time in the current item [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="seconds">0</param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task CreateSeekAsync(string id, int seconds);
        
        /// <summary>
        /// Seek to a time in the current item [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="seconds">0</param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task CreateSeekAsync(string id, int seconds, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Seek to a time in the current item [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="seconds">0</param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetSeekAsync(string id, int seconds);
        
        /// <summary>
        /// Seek to a time in the current item [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="seconds">0</param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetSeekAsync(string id, int seconds, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Set shuffle on [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetShuffleAsync(string id);
        
        /// <summary>
        /// Set shuffle on [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetShuffleAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Unset shuffle on [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteShuffleAsync(string id);
        
        /// <summary>
        /// Unset shuffle on [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteShuffleAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Gets the standby state for a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<bool> GetStandbyAsync(string id);
        
        /// <summary>
        /// Gets the standby state for a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.PlayerServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task<bool> GetStandbyAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Hardware standby a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetStandbyAsync(string id);
        
        /// <summary>
        /// Hardware standby a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the device 
        /// <br/>e.g. '769b36d1-1b53-444c-91cd-07093bd8317c'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.PlayerServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetStandbyAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Hardware unstandby a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the player 
        /// <br/>e.g. '808a2f3e-ecf4-4fed-800f-65e30f30f893'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteStandbyAsync(string id);
        
        /// <summary>
        /// Hardware unstandby a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the player 
        /// <br/>e.g. '808a2f3e-ecf4-4fed-800f-65e30f30f893'
        /// </param>
        /// <returns>OK</returns>
        /// <exception cref="Services.PlayerServiceException">Unauthorised.</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteStandbyAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Turn repeat on for the specified player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetRepeatAsync(string id);
        
        /// <summary>
        /// Turn repeat on for the specified player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetRepeatAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Turn repeat off for the specified player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteRepeatAsync(string id);
        
        /// <summary>
        /// Turn repeat off for the specified player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteRepeatAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Mute a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetMuteAsync(string id);
        
        /// <summary>
        /// Mute a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetMuteAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Unmute a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteMuteAsync(string id);
        
        /// <summary>
        /// Unmute a player [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task DeleteMuteAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Sets the volume to the specified level [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="level">50</param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetVolumeAsync(string id, int level);
        
        /// <summary>
        /// Sets the volume to the specified level [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="level">50</param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetVolumeAsync(string id, int level, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Increase or decrease the volume by a specified number of steps
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="steps">If specified a non-zero integer to increase or decrease playback volume by the specified number of steps. If 0, this action is a no-op. If not specified, this parameter defaults to 1.</param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task CreateVolumeAsync(string id, int? steps);
        
        /// <summary>
        /// Increase or decrease the volume by a specified number of steps
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="steps">If specified a non-zero integer to increase or decrease playback volume by the specified number of steps. If 0, this action is a no-op. If not specified, this parameter defaults to 1.</param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task CreateVolumeAsync(string id, int? steps, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Skip to the next track [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task CreateNextAsync(string id);
        
        /// <summary>
        /// Skip to the next track [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task CreateNextAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Skip to previous track [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task CreatePrevAsync(string id);
        
        /// <summary>
        /// Skip to previous track [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task CreatePrevAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Play album on player, starting from the specified track [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="playlistId">
        /// The id of the playlist 
        /// <br/>e.g. '124'
        /// </param>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetPlaylistAsync(string id, string playlistId, DataObjects.Body body);
        
        /// <summary>
        /// Play album on player, starting from the specified track [players]
        /// </summary>
        /// <param name="id">
        /// The identifier of the media player 
        /// <br/>e.g. '57ad969d-4f73-49f9-a768-644e60cdc97c'
        /// </param>
        /// <param name="playlistId">
        /// The id of the playlist 
        /// <br/>e.g. '124'
        /// </param>
        /// <returns>No Content</returns>
        /// <exception cref="Services.PlayerServiceException">No Content</exception>
        /// <exception cref="lorbeTor.JalleNex.HttpClients.Services.PeldevioWebserviceClientException">The request failed.</exception>
        System.Threading.Tasks.Task SetPlaylistAsync(string id, string playlistId, DataObjects.Body body, System.Threading.CancellationToken cancellationToken);
    }
}
