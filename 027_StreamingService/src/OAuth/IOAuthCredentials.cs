/*
 * Credentials variant that adds a token id and an EOAuthTokenState.
 */
using CyreTro.Os.App;

namespace StreamingService.OAuth
{
    public interface IOAuthCredentials : ICredentials
    {
        string TokenId { get; }
        EOAuthTokenState TokenState { get; }
    }
}
