/*
 * Declares one operation that clears the cookies tied to the user's account.
 */
namespace bravarex.Core.Account
{
    public interface IAccountCookieManager
    {
        void ClearAccountCookies();
    }
}
