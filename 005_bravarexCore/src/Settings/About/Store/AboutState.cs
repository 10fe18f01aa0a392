/*
 * Holds the strings shown on the About page. The setters are private, so the values are fixed once
 * a constructor has run.
 */
using Newtonsoft.Json;
using System;

namespace bravarex.Core.Settings.About.Store
{
    public class AboutState
    {
        public AboutState()
        {
            // The parameterless constructor sets every field to empty, so none of them starts out
            // null.
            Title = string.Empty;
            Version = string.Empty;
            Quality = string.Empty;
            OSVersion = string.Empty;
            XamarinVersion = string.Empty;
        }

        /// <summary>
        /// Json.NET builds instances through this constructor, matching JSON properties to
        /// parameters by name. A missing property arrives as null rather than empty.
        /// </summary>
        [JsonConstructor]
        public AboutState(string title, string version, string quality, string osVersion, string xamarinVersion)
        {
            Title = title;
            Version = version;
            Quality = quality;
            OSVersion = osVersion;
            XamarinVersion = xamarinVersion;
        }

        public string Title { get; private set; }
        public string Version { get; private set; }
        public string Quality { get; private set; }
        public string OSVersion { get; private set; }
        public string XamarinVersion { get; private set; }
    }
}
