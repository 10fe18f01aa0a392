#nullable enable

namespace bravarex.Core.Support.Store.Migration
{
    /// <summary>
    /// I provide a public interface for other code to ask for State to be
    /// 'migrated' (upgraded) to the latest version.
    /// </summary>
    internal interface IStateMigration
    {
        /// <summary>
        /// Cast/migrate to State and migrate all out of date contents to latest
        /// version.
        /// </summary>
        AppState MigrateTo(uint expectedVersion, IAppState oldState);
    }
}
