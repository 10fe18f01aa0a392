/*
 * OAuth login states; an uninitialised value defaults to Waiting, the first member.
 */
namespace StreamingService
{
    public enum EOAuthLoginState
    {
        Waiting,
        NotSupported,
        NoToken,
        TokenExpired,
        LoggedIn,
    }
}
