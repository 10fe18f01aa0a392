/*
 * Builds an IOAuthToken either from a library OAuthToken plus a token id and username, or from
 * OAuthTokenDetails.
 */
using CyreTro.MediaEndpoint.Support;

namespace StreamingService.OAuth
{
    public interface IOAuthTokenFactory
    {
        IOAuthToken Create(CyreTro.MediaEndpoint.Support.OAuthToken token, string tokenId,  string username);

        IOAuthToken Create(OAuthTokenDetails details);
    }
}
