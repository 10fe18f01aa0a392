/*
 * Contract for username/password login: observe state and username, log in, re-log in, log out, or
 * check credentials with Verify. Because verifyFirst defaults to true, omitting it requests
 * verification.
 */
using System;
using System.Threading.Tasks;

namespace StreamingService
{
    public interface IUsernamePasswordStreamingServiceHandler
    {
        IObservable<string> CurrentUsername { get; }
        IObservable<EUsernamePasswordLoginState> State { get; }
        Task<Boolean> Login(String username, String password, Boolean verifyFirst = true);
        Task Relogin();
        Task Logout();
        Task<Boolean> Verify(String username, String password);
    }
}
