/*
 * Builds a two-letter label from a tag name, upper-casing only the first letter, so "track" gives
 * "Tr". Names shorter than two characters make Substring throw.
 */
using System;
using CyreTro.Os.App;

namespace bravarex.ValueConverters.Search
{
    public static class RecentSearchTypeValueConverter
	{
		

		public static string Convert(ITag value)
		{
			string firstLetter = value.Name[0].ToString().ToUpper();
			string newString = firstLetter + value.Name.Substring(1, 1 );

			return newString;
		}
	}
}
