/*
 * Two credential kinds: a session id or an OAuth token.
 */
namespace CyreTro.Tidal
{
    public enum ETidalCredentialType
    {
        SessionId,
        OAuthToken
    }
}
