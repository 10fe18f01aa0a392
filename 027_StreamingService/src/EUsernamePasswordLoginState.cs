/*
 * Username/password login states; an uninitialised value defaults to Waiting, the first member.
 */
namespace StreamingService
{
    public enum EUsernamePasswordLoginState
    {
        Waiting,
        NotSupported,
        NoDetails,
        InvalidDetails,
        LoginError,
        LoggingIn,
        LoggedIn
    }
}
