/*
 * Immutable pair of a numeric subnet value and a name, defaulting to 0 and an empty string, and
 * restorable from JSON.
 */
using Newtonsoft.Json;

namespace bravarex.Core.Settings.Store
{
	public class SubnetState
	{
		public SubnetState()
		{
			Value = 0;
			Name = string.Empty;
		}

		[JsonConstructor]
		public SubnetState(
			uint value,
			string name)
		{
			Value = value;
			Name = name;
		}

		public uint Value { get; }
		public string Name { get; }
	}
}
