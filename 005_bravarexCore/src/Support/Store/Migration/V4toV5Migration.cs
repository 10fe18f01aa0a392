/*
 * Converts a version-4 state into the current AppState, dropping Pins and adding a new
 * ReviewPromptState; all other parts pass through.
 */
namespace bravarex.Core.Support.Store.Migration
{
    class V4toV5Migration : IMigration
    {
        public uint VersionIn => 4;
        public uint VersionOut => 5;

        public IAppState Migrate(IAppState stateIn)
        {
            var v4state = stateIn as AppStateV4;

            // This is the last migrator registered, so its result must be an AppState to pass
            // StateMigration's final check.
            return new AppState(
                v4state.House,
                v4state.SelectedRoom,
                v4state.Browse,
                v4state.Search,
                v4state.Queue,
                v4state.Settings,
                v4state.Navigation,
                v4state.Account,
                v4state.Onboarding,
                v4state.NCSI,
                v4state.DeviceUpdates,
                new ReviewPrompt.Store.ReviewPromptState()
                );
        }
    }
}
