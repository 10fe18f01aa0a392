#nullable enable


namespace bravarex.Core.Support.Store.Migration
{
    /// <summary>
    /// I represent a single version migration.  I allow upgrading of properties
    /// of IAppState from one version of State to another.  I should be
    /// implemented purely as a functional style 'pure' function, with no side
    /// effects.
    /// </summary>
    internal interface IMigration
    {
        /// <summary>
        /// I allow you to access the version I can migrate from.
        /// </summary>
        uint VersionIn { get; }

        /// <summary>
        /// I allow you to access the version I can migrate to.
        /// </summary>
        uint VersionOut { get; }

        /// <summary>
        /// I push an IAppState through a State migration to produce a fresh
        /// IAppState (which should be rehydrated into `State` using
        /// `ToObject&lt;State&gt;()`.
        /// </summary>
        /// <param name="stateIn">is the json/dictionary version of state to be
        /// upgraded</param>
        IAppState Migrate(IAppState stateIn);
    }
}
