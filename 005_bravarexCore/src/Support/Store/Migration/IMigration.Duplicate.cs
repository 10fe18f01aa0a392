/*
 * Declares a step from VersionIn to VersionOut that turns one IAppState into the next.
 */
namespace bravarex.Core.Support.Store.Migration
{
    interface IMigration
    {
        uint VersionIn { get; }
        uint VersionOut { get; }

        IAppState Migrate(IAppState stateIn);
    }
}
