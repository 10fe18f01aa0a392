/*
 * Formats the localised new-version message, passing a built-in English template as the default.
 * The version goes into {0} and a store name into {1}.
 */
using System;
using CyreTro.Os.App;

namespace bravarex.ValueConverters.Settings
{
    static class UpdateTitleValueConverter
	{
		

		public static string Convert(string value, ILocalisedTextProvider textProvder)
		{
			String template = textProvder.Text("Settings.AppUpdate.NewVersionAvailable", "A new Peldevio update ({0}) is now available on the {1}");

			return string.Format(template, value, "Play Store");
		}
	}
}
