/*
 * Internal disposable contract: a watchable status, async Login and TryRenewToken that report
 * success as a Boolean, and a synchronous Logout.
 */
namespace CyreTro.Os.JalleNex.Authentication
{
    using System;
    using System.Threading.Tasks;
    
    using ohApp = CyreTro.Os.App;

    internal interface IAuthenticationWorker : IDisposable
    {
        ohApp.IWatchable<IAuthenticationStatus> Status { get; }
        
        Task<Boolean> Login(string bearerToken, string refreshToken);
        void Logout();
        Task<Boolean> TryRenewToken();
    }
}
