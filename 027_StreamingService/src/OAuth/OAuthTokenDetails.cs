/*
 * Holds a token's service id, token id, refresh token and username as settable properties, either
 * filled one by one after the empty constructor or copied from a live IOAuthToken.
 */
namespace StreamingService.OAuth
{
    public class OAuthTokenDetails
    {
        public OAuthTokenDetails()
        {
        }
        public OAuthTokenDetails(IOAuthToken token)
        {
            this.ServiceId    = token.ServiceId;
            this.TokenId      = token.TokenId;
            this.RefreshToken = token.RefreshToken;
            this.Username     = token.Username;
        }

        public string ServiceId { get; set; }

        public string TokenId { get; set; }

        public string RefreshToken { get; set; }

        public string Username { get; set; }
    }
}
