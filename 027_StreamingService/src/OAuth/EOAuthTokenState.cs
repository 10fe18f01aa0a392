/*
 * Token states; an uninitialised value defaults to NoToken, the zero member.
 */
namespace StreamingService.OAuth
{
    public enum EOAuthTokenState
    {
        NoToken,
        TokenRefreshInProgress,
        TokenPresent,
        TokenExpired,
    }
}
