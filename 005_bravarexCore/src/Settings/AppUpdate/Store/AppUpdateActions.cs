/*
 * Two Redux actions that the app-update reducer handles: one carries an available version and its
 * release notes, and the other clears that information.
 */
using System.Collections.Generic;

using Redux;

namespace bravarex.Core.Settings.AppUpdate.Store
{
	public class AppUpdateSetAvailable : IAction
	{
		/// <summary>
		/// The parameterless form gives an empty version and no notes.
		/// </summary>
		public AppUpdateSetAvailable()
		{
			Version = string.Empty;
			Notes = new List<string>();
		}

		public AppUpdateSetAvailable(
			string version,
			IReadOnlyList<string> notes)
		{
			Version = version;
			Notes = notes;
		}

		public string Version { get; }
		public IReadOnlyList<string> Notes { get; }
	}

	public class AppUpdateSetNotAvailable : IAction
	{
		public AppUpdateSetNotAvailable()
		{ }
	}
}
