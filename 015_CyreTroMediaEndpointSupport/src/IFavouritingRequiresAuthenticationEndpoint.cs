/*
 * Login state for endpoints that need authentication before favouriting; Password can only be set.
 */
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IFavouritingRequiresAuthenticationEndpoint
    {
        bool IsAuthenticated { get; }
        string Username { get; set; }
        string Password { set; }
        Task<bool> Verify(string password);
    }
}
