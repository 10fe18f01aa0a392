/*
 * Turns an external input value into a resource key for its input icon. It tests the input's
 * system name against known prefixes, case-insensitively and in order, so the first match wins: a
 * name starting with "HDMI" gives "res:Input_Hdmi". Names matching none of the prefixes keep
 * "res:Input_Default".
 */
using System;
using Android.Runtime;
using CyreTro.Os.App;
using Java.Util;

namespace bravarex.ValueConverters
{
    static class InputImageValueConverter
	{
		

		public static string Convert(string value)
		{
            String inputKey = "Input_Default";

			String systemName = ExternalInputUri.InputSystemName(value);
			if(systemName.StartsWith("toslink", StringComparison.OrdinalIgnoreCase)) {
				inputKey = "Input_Toslink";
			}
			else if (systemName.StartsWith("spdif", StringComparison.OrdinalIgnoreCase)) {
				inputKey = "Input_Spdif";
			}
			else if (systemName.StartsWith("hdmi", StringComparison.OrdinalIgnoreCase)) {
				inputKey = "Input_Hdmi";
			}
			else if (systemName.StartsWith("front aux", StringComparison.OrdinalIgnoreCase)) {
				inputKey = "Input_35mm";
			}
			else if (systemName.StartsWith("phono", StringComparison.OrdinalIgnoreCase)) {
				inputKey = "Input_Rca";
			}
			else if (systemName.StartsWith("balanced", StringComparison.OrdinalIgnoreCase)) {
				inputKey = "Input_Balanced";
			}
			else if (systemName.StartsWith("exakt", StringComparison.OrdinalIgnoreCase)) {
				inputKey = "Input_Exakt";
			}

            // The "res:" prefix is added to every result, including the default.
            return "res:" + inputKey;
        }

	}

}
