/*
 * Builds browse-tree media datums for channels, categories and plain containers, tagging them with
 * titles, artwork and playable stream addresses. For a channel, the stream keys are filtered by
 * subscription and ranked by a bitrate read from the key. Every allowed stream becomes a calmradio
 * URI, and the best-ranked one also becomes the channel's pin.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace CyreTro.CalmRadio.MediaEndpoint
{
    internal sealed class CalmRadioMediaDatumFactory
    {
        private const string kPinMode = "calmradio";

        private readonly ITagManager tagManager;
        private readonly IBrowseTreeSupport browseTreeSupport;
        private readonly Regex bitrateRegex;
        private readonly string artworkServer;

        public CalmRadioMediaDatumFactory(ITagManager tagManager, IBrowseTreeSupport browseTreeSupport, string artworkServer)
        {
            this.tagManager = tagManager;
            this.browseTreeSupport = browseTreeSupport;
            // Captures the first run of digits in a stream key, read as its bitrate.
            this.bitrateRegex = new Regex(@"(\d+)", RegexOptions.IgnoreCase);
            this.artworkServer = artworkServer;
        }

        public IBrowseTreeSupport Support => browseTreeSupport;

        public IMediaDatum CreateChannel(IMediaDatum parentDatum, IChannel channel, Boolean isFavourited, Boolean isPaidSubscription)
        {
            var datum = browseTreeSupport.CreateRadioStation(parentDatum, channel.Id.ToString());
            datum.Add(tagManager.Audio.Title, channel.Title);
            datum.Add(tagManager.Audio.Description, channel.Description);
            datum.Add(tagManager.Audio.Favourited, isFavourited.ToString());
            // Inactive channels get no streams. Otherwise, keys are ordered best first and paid
            // keys are dropped unless the user has a paid subscription; free keys are always kept.
            var streams
                = channel.Active
                ? channel.Streams.Keys.OrderByDescending(key => Prioritise(key)).Where(key => IsFree(key) || isPaidSubscription).ToList()
                : new List<string>();

            if (streams.Any())
            {
                var uris = streams.Select(key => string.Format("calmradio://stream?{0}", WebUtility.UrlEncode(channel.Streams[key])));
                datum.Add(tagManager.Audio.Uri, new MediaValue(uris));

                var pinType = EPinType.InvocationSender;
                // The pin points at the highest-priority allowed stream.
                var firstStream = streams.First();
                var encodedUri = PinHelpers.EncodeUrl(channel.Streams[firstStream]);
                var args = new Dictionary<string, string> { { "path", encodedUri } };
                var pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, args);
                datum.Add(tagManager.Pins.Mode, kPinMode);
                datum.Add(tagManager.Pins.Type, pinType.ToTypeString());
                datum.Add(tagManager.Pins.Uri, pinUri);
            }

            // A channel with no usable stream is still created, but it is marked Unavailable and
            // has no URI or pin tags.
            datum.Add(tagManager.Audio.Availability, (streams.Any() ? "Available" : "Unavailable"));
            datum.Add(tagManager.Audio.Artwork, GetArtwork(channel.Image));
            return datum;
        }

        public IMediaDatum CreateCategory(IMediaDatum parentDatum, string pathKey, string pathValue, ICategory category)
        {
            var datum = browseTreeSupport.CreateContainer(parentDatum, pathKey, pathValue, tagManager.Container.Title);
            datum.Add(tagManager.Audio.Title, category.Name);
            datum.Add(tagManager.Container.Artwork, GetArtwork(category.Image));
            return datum;
        }

        public IMediaDatum CreateContainer(IMediaDatum parentDatum, string pathKey, string pathValue, string title, string artwork, params ITag[] tags)
        {
            var container = browseTreeSupport.CreateContainer(parentDatum, pathKey, pathValue, tags);
            container.Add(tagManager.Container.Title, title);

            // Artwork is added only when one is given; null and empty strings are skipped.
            if (!string.IsNullOrEmpty(artwork))
            {
                container.Add(tagManager.Container.Artwork, artwork);
            }

            return container;
        }

        private string GetArtwork(string uri)
        {
            // Plain concatenation with no separator, so any slash between server and path must
            // come from one of the two parts.
            return string.Format("{0}{1}", artworkServer, uri);
        }

        private uint Prioritise(string streamKey)
        {
            var match = bitrateRegex.Match(streamKey);

            if (match.Success)
            {
                // Group 0 is the whole match, which here is just the digits.
                var bitrate = uint.Parse(match.Groups[0].Value);

                if (!IsFree(streamKey))
                {
                    // Shifting paid bitrates left by 8 multiplies them by 256, so paid streams
                    // rank above free ones. For example, "free128" scores 128 while "aac64" scores
                    // 16384.
                    return bitrate << 8;
                }

                return bitrate;
            }

            // Keys without digits score zero and sort last.
            return 0x00;
        }

        private bool IsFree(string streamKey)
        {
            // Case-insensitive substring test, so "Free128" and "aacfree" both count as free.
            return streamKey.ToLowerInvariant().Contains("free");
        }
    }
}
