/*
 * Maps actions onto a new immutable AppUpdateState. Startup and not-available both reset to "no
 * update", while an available action copies its version and notes. Any other action returns the
 * same state instance.
 */
using Redux;

using Core.Common.Redux;

namespace bravarex.Core.Settings.AppUpdate.Store
{
	internal class AppUpdateReducer
	{
		public AppUpdateState Reduce(AppUpdateState state, IAction action)
		{
			switch (action)
			{
				case PrepareForStartup startup:
					return PrepareForStartup(state, startup);
				case AppUpdateSetAvailable available:
					return AppUpdateSetAvailable(state, available);
				case AppUpdateSetNotAvailable notAvailable:
					return AppUpdateSetNotAvailable(state, notAvailable);
				default:
					// Unrelated actions get back the same instance, so the state object is
					// replaced only in the three cases above.
					return state;
			}
		}

		private AppUpdateState PrepareForStartup(AppUpdateState state, PrepareForStartup action)
		{
			return new AppUpdateState(false, string.Empty, new string[0]);
		}

		private AppUpdateState AppUpdateSetAvailable(AppUpdateState state, AppUpdateSetAvailable action)
		{
			// Notes is stored as the action's own list reference, so the new state shares that
			// list with the action.
			return new AppUpdateState(true, action.Version, action.Notes);
		}

		private AppUpdateState AppUpdateSetNotAvailable(AppUpdateState state, AppUpdateSetNotAvailable action)
		{
			return new AppUpdateState(false, string.Empty, new string[0]);
		}
	}
}
