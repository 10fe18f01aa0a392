/*
 * Disposable handle to one OAuth token, identified by service id, token id and username. It
 * exposes its refresh token, a watchable state and an observable of refresh tokens. GetAccessToken
 * is asynchronous and cancellable, with forceRefresh false by default, while AccessToken is read
 * synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace StreamingService.OAuth
{
    public interface IOAuthToken : IDisposable
    {
        string ServiceId { get; }
        string TokenId { get; }
        string Username { get; }
        string RefreshToken { get; }
        
        IWatchable<EOAuthTokenState> TokenState { get; }
        
        Task Clear();
        Task<String> GetAccessToken(CancellationToken cancellationToken, Boolean forceRefresh = false);
        
        IObservable<String> RefreshTokenSubject { get; }
        
        String AccessToken { get; }
    }
}
