/*
 * Contract for registering proxy endpoints and playlist checkers, each queryable by endpoint id
 * string or by object. GetHandlerFor and GetCheckerFor return the playlist and checker objects for
 * an endpoint id. Register alone returns a Boolean; the other registration methods return void.
 */
using System;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService
{
    public interface IMediaEndpointPlaylistManager
    {
        Boolean IsRegistered(String endpointId);
        Boolean IsRegistered(IProxyMediaEndpoint endpoint);

        Boolean IsCheckerRegistered(String endpointId);

        void RegisterChecker(IMediaEndpointPlaylistsChecker checker);
        
        void UnRegisterChecker(String endpointId);
        void UnRegisterChecker(IMediaEndpointPlaylistsChecker checker);
        
        Boolean Register(IProxyMediaEndpoint endpoint);
        void UnRegister(IProxyMediaEndpoint endpoint);

        IMediaEndpointPlaylists GetHandlerFor(String endpointId);
        IMediaEndpointPlaylistsChecker GetCheckerFor(String endpointId);
    }
}
