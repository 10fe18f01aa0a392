/*
 * Upgrades a stored app state to the current shape by chaining single-version migrations held in a
 * map keyed by source version. MigrateTo starts at the old state's version and applies one
 * migrator per step until it reaches the target, feeding each result into the next. The final
 * result must be an AppState. AppStateV5 only forwards its twelve parts to AppState's constructor.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace bravarex.Core.Support.Store.Migration
{
    class AppStateV5 : AppState, IAppState
    {
        [JsonConstructor]
        public AppStateV5(
            House.Store.HouseState house,
            SelectedRoom.Store.SelectedRoomState selectedRoom,
            Browse.Store.BrowseState browse,
            Search.Store.SearchState search,
            Queue.Store.QueueState queue,
            Settings.Store.SettingsState settings,
            Navigation.Store.NavigationState navigation,
            Account.Store.AccountState account,
            Onboarding.Store.OnboardingState onboarding,
            Ncsi.Store.NcsiState ncsi,
            global::Core.Common.Configuration.DeviceUpdates.Store.DeviceUpdateState deviceUpdates,
            ReviewPrompt.Store.ReviewPromptState reviewPrompt
        ) : base(
            house,
            selectedRoom,
            browse,
            search,
            queue,
            settings,
            navigation,
            account,
            onboarding,
            ncsi,
            deviceUpdates,
            reviewPrompt)
        {
        }
    }


    class StateMigration : IStateMigration
    {
        /// <summary>
        /// Keyed by VersionIn. Each entry must advance exactly one version, because the loop
        /// indexes by its counter and never rereads the version of the intermediate state.
        /// </summary>
        private readonly Dictionary<uint, IMigration> migrators;

        public StateMigration()
        {
            migrators = new Dictionary<uint, IMigration>();
            migrators.Add(1, new V1toV2Migration());
            migrators.Add(2, new V2toV3Migration());
            migrators.Add(3, new V3toV4Migration());
            migrators.Add(4, new V4toV5Migration());
        }

        internal StateMigration(Dictionary<uint, IMigration> migrators)
        {
            this.migrators = migrators;
        }

        public AppState MigrateTo(uint expectedVersion, IAppState oldState)
        {
            var state = oldState;
            // Going from version 2 to 5 applies migrators 2, 3 and 4. A state already at or past
            // the target goes straight to the type check, and a gap in the keys throws
            // KeyNotFoundException.
            for (uint i = oldState.Version; i < expectedVersion; ++i)
            {
                state = migrators[i].Migrate(state);
            }
            Do.Assert(state is AppState, "StateMigrations have not returned the correct state type.");
            return state as AppState;
        }
    }
}
