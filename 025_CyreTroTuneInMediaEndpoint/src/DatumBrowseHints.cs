/*
 * Reads browse parameters from the query string of a media datum's Id, which has to parse as an
 * absolute URI or the constructor throws. For each of id, key, link and hint it records whether
 * the parameter is present along with its value. The link value is Base64-decoded through
 * LinkExtensions.Decode. Available is true when id, key or link is present, so a datum that
 * carries only a hint counts as not browsable.
 */
using System;
using System.Collections.Generic;

using CyreTro.Os.App;
using CyreTro.TuneIn.MediaEndpoint.Utils;

namespace CyreTro.TuneIn.MediaEndpoint
{
    internal struct DatumBrowseHints
    {
        public DatumBrowseHints(IMediaDatum datum)
        {
            Uri uri = new Uri(datum.Id);
            // Parameter names are matched with the default comparer, so the checks below are
            // case-sensitive.
            Dictionary<string, string> query = new Dictionary<string, string>(Lri.ParseQuery(uri.Query));

            if (query.ContainsKey("id"))
            {
                HasId = true;
                Id = query["id"];
            }
            else
            {
                HasId = false;
                Id = null;
            }

            if (query.ContainsKey("key"))
            {
                HasKey = true;
                Key = query["key"];
            }
            else
            {
                HasKey = false;
                Key = null;
            }

            if (query.ContainsKey("link"))
            {
                HasLink = true;
                string encodedLink = query["link"];
                // A link that is not valid Base64 makes Decode throw, and the whole constructor
                // fails with it.
                Link = LinkExtensions.Decode(encodedLink);
            }
            else
            {
                HasLink = false;
                Link = null;
            }

            if (query.ContainsKey("hint"))
            {
                HasHint = true;
                Hint = query["hint"];
                return;
            }
            HasHint = false;
            Hint = null;
        }

        public bool HasId { get; private set; }

        public bool HasKey { get; private set; }

        public bool HasLink { get; private set; }

        public bool HasHint { get; private set; }

        /// <summary>
        /// HasHint is left out on purpose: a hint only picks among strategies that still need an
        /// id, key or link.
        /// </summary>
        public bool Available
        {
            get { return HasId || HasKey || HasLink; }
        }

        public string Id { get; private set; }

        public string Key { get; private set; }

        public string Link { get; private set; }

        public string Hint { get; private set; }
    }
}
