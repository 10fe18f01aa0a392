/*
 * Holds the fixed mapping for the four bottom tabs between their numeric positions, string keys
 * and menu resource ids, in both directions, so callers can convert any one form into another. The
 * four dictionaries have to be kept in step: adding a tab means a new index constant and an entry
 * in each table.
 */
using System.Collections.Generic;

namespace bravarex.Navigation
{
	public static class TabHelpers
	{
		public static IReadOnlyDictionary<int, string> TabIndexToKeyLookup { get; } = new Dictionary<int, string>
		{
			{ kTabRoomsIndex, "Rooms" },
			{ kTabBrowseIndex, "Browse" },
			{ kTabQueueIndex, "Queue" },
			{ kTabMoreIndex, "More" },
		};

		public static IReadOnlyDictionary<string, int> TabKeyToIndexLookup { get; } = new Dictionary<string, int>
		{
            {"Rooms", kTabRoomsIndex },
			{"Browse", kTabBrowseIndex },
			{"Queue", kTabQueueIndex },
			{ "More", kTabMoreIndex },
		};

		/// <summary>
		/// The More tab's index maps to the tab_settings resource id, so index 3 goes to
		/// tab_settings and back to 3.
		/// </summary>
		public static IReadOnlyDictionary<int, int> TabIndexToResourceIdLookup { get; } = new Dictionary<int, int>
		{
			{kTabRoomsIndex, Resource.Id.tab_rooms },
			{kTabBrowseIndex, Resource.Id.tab_browse },
			{kTabQueueIndex, Resource.Id.tab_queue },
			{kTabMoreIndex, Resource.Id.tab_settings },
		};

		public static IReadOnlyDictionary<int, int> TabResourceIdToIndexLookup { get; } = new Dictionary<int, int>
		{
			{Resource.Id.tab_rooms, kTabRoomsIndex },
			{Resource.Id.tab_browse, kTabBrowseIndex },
			{Resource.Id.tab_queue, kTabQueueIndex },
			{Resource.Id.tab_settings, kTabMoreIndex },
		};

		/// <summary>
		/// These are compile-time constants, so the static initialisers above can use them even
		/// though they are declared later.
		/// </summary>
		public const int kTabRoomsIndex = 0;
		public const int kTabBrowseIndex = 1;
        public const int kTabQueueIndex = 2;
        public const int kTabMoreIndex = 3;
    }
}
