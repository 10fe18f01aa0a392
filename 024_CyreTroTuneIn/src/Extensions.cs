/*
 * These extensions sort TuneIn guide ids into kinds by their first letter and screen bodies and
 * search results. They also turn child entries into a body snapshot. Every kind test returns false
 * for a null or empty id. The kind tests ignore case, while IsValid compares prefixes
 * case-sensitively with the current culture.
 */
using CyreTro.MediaEndpoint.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CyreTro.TuneIn
{
    public static class Extensions
    {
        /// <summary>
        /// These are the prefixes IsValid accepts. "u" is absent, so an id like "u12" fails IsValid
        /// even though IsStation accepts it.
        /// </summary>
        private static readonly List<string> aValues = new List<string> { "s", "p", "r", "c", "f", "g" };

        // response validation

        public static bool IsValid(this IBody aBody)
        {
            if (string.IsNullOrEmpty(aBody.Id))
                return false;

            var isStation = false;
            // The loop ORs together a match against each prefix. For "g22" the "g" entry sets the
            // result to true, and for "S9" none match because the comparison is case-sensitive.
            foreach (var item in aValues)
                isStation |= aBody.Id.StartsWith(item);

            return isStation;
        }

        // start with "s" - station
        public static bool IsStation(this IBody body)
        {
            return IsStation(body.Id);
        }
        public static bool IsStation(this IChild child)
        {
            return IsStation(child.Id);
        }
        public static bool IsStation(this string id)
        {
            // A station id starts with "s" or "u" in either case, so "S9" and "u12" both count.
            return !string.IsNullOrEmpty(id) && (id.StartsWith("s", StringComparison.OrdinalIgnoreCase) || id.StartsWith("u", StringComparison.OrdinalIgnoreCase));
        }

        // start with "p" - podcast
        public static bool IsShow(this IBody body)
        {
            return IsShow(body.Id);
        }
        public static bool IsShow(this IChild child)
        {
            return IsShow(child.Id);
        }
        public static bool IsShow(this string id)
        {
            return !string.IsNullOrEmpty(id) && id.StartsWith("p", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsStationOrShow(this IBody body)
        {
            return !string.IsNullOrEmpty(body.Id) && (IsStation(body.Id) || IsShow(body.Id));
        }
        public static bool IsStationOrShow(this IChild child)
        {
            return !string.IsNullOrEmpty(child.Id) && (IsStation(child.Id) || IsShow(child.Id));
        }

        // start with "t" - specific podcast episode, aka topic
        public static bool IsShowOrEpisode(this string id)
        {
            // Episode ids start with "t" and show ids with "p", so "t100" and "P7" both return
            // true.
            return !string.IsNullOrEmpty(id) && (id.StartsWith("t", StringComparison.OrdinalIgnoreCase) || id.StartsWith("p", StringComparison.OrdinalIgnoreCase));
        }
        public static bool IsEpisode(this string id)
        {
            return !string.IsNullOrEmpty(id) && id.StartsWith("t", StringComparison.OrdinalIgnoreCase);
        }
        // start with "g" - genre
        public static bool IsGenre(this IChild child)
        {
            return !string.IsNullOrEmpty(child.Id) && IsGenre(child.Id);
        }
        public static bool IsGenre(this string id)
        {
            return !string.IsNullOrEmpty(id) && id.StartsWith("g", StringComparison.OrdinalIgnoreCase);
        }
        // search methods
        public static bool IsInvalidSearchResult(this IBody body)
        {
            // A body with no text cannot be recognised as a result, so it is treated as invalid.
            if (string.IsNullOrEmpty(body.Text))
                return true;

            // Lowercasing first makes the phrase checks case-insensitive, so "No Results For jazz"
            // matches.
            var lowerCaseText = body.Text.ToLowerInvariant();
            return lowerCaseText.Contains("no results for") || lowerCaseText.Contains("not playable") || lowerCaseText.Contains("other results:") || lowerCaseText.Contains("did you mean");
        }

        public static ISnapshot<IBody> ChildToBody(IEnumerable<IChild> children)
        {
            var body = new List<IBody>();

            // The foreach casts each IChild to Child, and any other implementation throws
            // InvalidCastException. Playing takes the child's NowPlaying. Genre, Show, Bitrate and
            // the other child-only fields are dropped. Client is copied, so the new bodies can
            // browse without calling Deserialize.
            foreach (Child child in children)
                body.Add(new Body { Text = child.Text, Client = child.Client, CurrentTrack = child.CurrentTrack, Id = child.Id, Image = child.Image, isPreset = child.isPreset, Link = child.Link, Playing = child.NowPlaying, Type = child.Type });

            return new ListSnapshot<IBody>(body);
        }
    }
}
