/*
 * Public face of a streaming service. It has a fixed ServiceId plus observable streams for
 * supported and preferred login methods, device support, the state of each login path, the current
 * username and the proxy endpoint. The two handler properties expose the OAuth and
 * username/password operations, and Logout is asynchronous.
 */
using System;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService
{
    public interface IStreamingService
    {
        string ServiceId { get; }

        IObservable<Boolean> SupportsOAuthLogin { get; }
        IObservable<Boolean> SupportsUsernamePasswordLogin { get; }
        IObservable<EPreferredLoginMethod> PreferredLoginMethod { get; }
        IObservable<EDeviceSupportState> DeviceSupportState {get;}
        IObservable<EOAuthLoginState> OAuthLoginState {get;}
        IObservable<EUsernamePasswordLoginState> UsernamePasswordLoginState {get;}
        
        IOAuthStreamingServiceHandler OAuthHandler { get; }
        IUsernamePasswordStreamingServiceHandler UsernamePasswordHandler {get;}
        
        IObservable<String> CurrentUsername { get; }

        IObservable<IProxyMediaEndpoint> Endpoint { get; }

        /**
        * Subscribes to the given combined states and provides a combined output state.
        */
        IObservable<StreamingServiceStateCollection> CombinedState {get;}

        Task Logout();
    }
}
