/*
 * Checks a bearer token's scopes and returns true or false.
 */
namespace CyreTro.Os.JalleNex.Authentication
{
    public interface IBearerTokenValidator
    {
        bool ValidateScopes(string bearerToken);
    }
}
