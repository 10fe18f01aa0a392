/*
 * Immutable snapshot of whether an app update is available, with its version and release notes.
 * The JSON constructor lets Newtonsoft.Json rebuild it from serialized state.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace bravarex.Core.Settings.AppUpdate.Store
{
	public class AppUpdateState
	{
		public AppUpdateState()
		{
			Available = false;
			Version = string.Empty;
			Notes = new List<string>();
		}

		[JsonConstructor]
		public AppUpdateState(
			bool available,
			string version,
			IReadOnlyList<string> notes)
		{
			Available = available;
			Version = version;
			Notes = notes;
		}

		public bool Available { get; }
		public string Version { get; }
		public IReadOnlyList<string> Notes { get; }
	}
}
