/*
 * An immutable token holder; the expiry is stored exactly as supplied, with no check and no unit
 * conversion.
 */
namespace CyreTro.MediaEndpoint.Support
{
    public class OAuthToken
    {
        public OAuthToken(string accessToken, uint expiry, string refreshToken)
        {
            AccessToken = accessToken;
            Expiry = expiry;
            RefreshToken = refreshToken;
        }

        public uint Expiry { get; }
        public string AccessToken { get; }
        public string RefreshToken { get; }
    }
}
