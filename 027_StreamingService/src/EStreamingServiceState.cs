/*
 * Overall service states; an uninitialised value defaults to Unknown. Each login method has a
 * separate login state and a separate error state.
 */
namespace StreamingService
{
    public enum EStreamingServiceState
    {
        Unknown,
        Unsupported,
        NotAssociated,
        Busy,
        Disabled,
        UPLogin,
        UPLoginError,
        OAuthLogin,
        OAuthLoginError,
        Available,
    }
}
