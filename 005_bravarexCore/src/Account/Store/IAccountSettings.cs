/*
 * Account settings with fallback behaviour over AccountState, plus a read-write LinnAccount state.
 */
using bravarex.Core.Settings.Application;

namespace bravarex.Core.Account.Store
{
    public interface IAccountSettings : IFallbackSettings<AccountState>
    {
        LinnAccountState LinnAccount { get; set; }
    }
}
