/*
 * Returns a localised placeholder title from resources when the value is null or empty, and
 * otherwise returns the value unchanged.
 */
using System;
using Android.Content;

namespace bravarex.ValueConverters.Settings
{
    static class EmptyTitleValueConverter
	{
		

		public static string Convert(Context context, string value)
		{
			if(string.IsNullOrEmpty(value))
			{
				return context.GetString(Resource.String.component_empty_string_title);
			}

			return value;
		}
	}
}
