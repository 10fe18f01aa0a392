/*
 * Builds the ordered list of labelled rows for a media information screen from one metadata
 * object. GetInformationValues walks a fixed sequence of tags, and the order of its calls is the
 * order of the rows. Each tag goes through DoGetInfo, which localises the label, drops
 * case-insensitive duplicate values and skips blank ones. Album, artist and composer rows get link
 * actions when a linked id exists and search actions otherwise; the injected delegates build those
 * actions. Quality is a single row combined from the codec, sample rate, bit depth, bitrate and
 * weight tags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using bravarex.Core.Browse;
using bravarex.Core.Support.Extensions;
using bravarex.Core.ValueConverters;
using bravarex.Core.ValueConverters.MediaMetadata;
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.Information
{
    internal class InformationValueFactory : IInformationValueFactory
    {
        private readonly ITagManager tagManager;
        private readonly ILinkToManager linkToManager;
        private readonly ILocalisedTextProvider textProvider;
        /// <summary>
        /// Chooses the tag that composer searches run against, per metadata item.
        /// </summary>
        private readonly Func<IMediaMetadata, ITag> composerSearchTagSelector;
        /// <summary>
        /// Builds the action for a row that opens an item by its fetch type and id.
        /// </summary>
        private readonly Func<EFetchByIdType, string, Action> linkActionFactory;
        /// <summary>
        /// Builds the action for a row that starts a search from tag, type, id, term and artwork
        /// URI.
        /// </summary>
        private readonly Func<ITag /* search tag */, ITag /* search type */, string /* id */, string /* search term */, string /* artwork uri */, Action> searchActionFactory;

        /// <summary>
        /// Suffix stripped or expanded by the number parsers below.
        /// </summary>
        private const string kKilohertzPostfix = "kHz";

        public InformationValueFactory(ITagManager tagManager, ILinkToManager linkToManager, ILocalisedTextProvider textProvider, Func<IMediaMetadata, ITag> composerSearchTagSelector, Func<EFetchByIdType, string, Action> linkActionFactory, Func<ITag /* search tag */, ITag /* search type */, string /* id */, string /* search term */, string /* artwork uri */, Action> searchActionFactory)
        {
            this.tagManager = tagManager;
            this.linkToManager = linkToManager;
            this.textProvider = textProvider;
            this.composerSearchTagSelector = composerSearchTagSelector;
            this.linkActionFactory = linkActionFactory;
            this.searchActionFactory = searchActionFactory;

        }

        public IEnumerable<IInformationValue> GetInformationValues(IMediaMetadata metadata)
        {
            // Only an initial capacity based on the metadata's entry count; the list grows as
            // needed.
            var values = new List<IInformationValue>(metadata.Count());

            var datum = metadata as IMediaDatum;

            // Artists get no title row and no album link.
            if (!datum.IsArtist())
            {
                values.AddRange(GetTitleValues(metadata));

                // The album link is added only for items that have an audio title.
                if (metadata[tagManager.Audio.Title] != null)
                {
                    values.AddRange(GetAlbumLink(metadata));
                }
            }

            values.AddRange(GetInfo(metadata, tagManager.Audio.Podcast));

            values.AddRange(GetArtistLink(metadata, tagManager.Audio.Artist));
            // Both rows use the linked artist id of the whole item, so when one exists they link
            // to the same artist.
            values.AddRange(GetArtistLink(metadata, tagManager.Audio.AlbumArtistName));

            values.AddRange(GetSearchableValues(metadata, tagManager.Audio.Composer, composerSearchTagSelector(metadata)));

            values.AddRange(GetInfo(metadata, tagManager.Audio.Conductor));

            // Radio

            values.AddRange(GetInfo(metadata, tagManager.Radio.Host));

            // Artist

            values.AddRange(GetInfo(metadata, tagManager.Audio.ArtistBiographyContent));
                        
            values.AddRange(GetInfo(metadata, tagManager.Audio.Published));
            // Duration is stored in milliseconds and shown as minutes and seconds; an unparseable
            // value yields no row.
            values.AddRange(GetFormattedInfo(metadata, tagManager.Audio.Duration, FormatDuration));
            values.AddRange(GetInfo(metadata, tagManager.Audio.Genre));
            values.AddRange(GetInfo(metadata, tagManager.Audio.AlbumGenre));
            values.AddRange(GetInfo(metadata, tagManager.Audio.Year));
            values.AddRange(GetInfo(metadata, tagManager.Audio.AlbumYear));

            var isRadioShow = datum.IsRadioShow();
            var hasDescription = metadata[tagManager.Audio.Description] != null;

            // A radio show with no description shows its track value under the Description label.
            // When it has a description, the track row is dropped and the description is added
            // further down.
            if (!isRadioShow)
            {
                values.AddRange(GetInfo(metadata, tagManager.Audio.Track));
            }
            else if (!hasDescription)
            {
                values.AddRange(GetInfoWithDisplayTag(metadata, tagManager.Audio.Track, tagManager.Audio.Description));
            }

            values.AddRange(GetInfo(metadata, tagManager.Audio.Tracks));
            values.AddRange(GetInfo(metadata, tagManager.Audio.Disc));
            values.AddRange(GetInfo(metadata, tagManager.Audio.AlbumDiscs));

            // Null when there is no codec, rate, depth, bitrate or weight information to show.
            var qualityValue = GetQualityValue(metadata);
            if (qualityValue != null)
            {
                values.Add(qualityValue);
            }

            values.AddRange(GetInfo(metadata, tagManager.Audio.Bpm));
            values.AddRange(GetInfo(metadata, tagManager.Audio.Channels));

            // Radio

            values.AddRange(GetInfo(metadata, tagManager.Radio.Slogan));
            values.AddRange(GetInfo(metadata, tagManager.Radio.Schedule));

            if (hasDescription)
            {
                values.AddRange(GetInfo(metadata, tagManager.Audio.Description));
            }

            values.AddRange(GetInfo(metadata, tagManager.Audio.Grouping));
            values.AddRange(GetInfo(metadata, tagManager.Audio.Lyrics));

            values.AddRange(GetInfo(metadata, tagManager.Audio.Availability));
            values.AddRange(GetInfo(metadata, tagManager.Audio.Type));
            values.AddRange(GetInfo(metadata, tagManager.Audio.Location));
            values.AddRange(GetInfo(metadata, tagManager.Audio.Language));

            // Radio

            values.AddRange(GetInfo(metadata, tagManager.Radio.Network));

            // URI and artwork file rows always come last.
            AddUriInfo(values, metadata);

            return values;
        }

        /// <summary>
        /// Returns the rows of the first title tag that has any, checked in this order: audio
        /// title, playlist title, album title, container title. Returns an empty array when none of
        /// them has a value.
        /// </summary>
        IEnumerable<IInformationValue> GetTitleValues(IMediaMetadata metadata)
        {
            var values = GetInfo(metadata, tagManager.Audio.Title);
            if (values.Any())
            {
                return values;
            }

            values = GetInfo(metadata, tagManager.Playlist.Title);
            if (values.Any())
            {
                return values;
            }

            values = GetInfo(metadata, tagManager.Audio.AlbumTitle);
            if (values.Any())
            {
                return values;
            }

            values = GetInfo(metadata, tagManager.Container.Title);
            if (values.Any())
            {
                return values;
            }

            return Array.Empty<IInformationValue>();
        }

        /// <summary>
        /// The row is labelled with the weight tag's name. The weight value is added in brackets
        /// after the computed quality string, or is used alone when that string is empty.
        /// </summary>
        IInformationValue? GetQualityValue(IMediaMetadata metadata)
        {
            var localisedTag = TagNameValueConverter.Convert(tagManager.Audio.Weight, textProvider);
            var codecString = metadata[tagManager.Audio.Codec]?.Value  ?? string.Empty;
            var samplerate = ParseDoubleFromTag(metadata, tagManager.Audio.Samplerate);
            var bitdepth = ParseUintFromTag(metadata, tagManager.Audio.Bitdepth);
            var bitrate = ParseUintFromTag(metadata, tagManager.Audio.Bitrate);

            var lossless = metadata[tagManager.Audio.Weight]?.Value ?? string.Empty; // value related to the quality of the track
            var hasLossless = !string.IsNullOrWhiteSpace(lossless);

            var qualityString = AudioQualityValueConverter.GetQualityString(codecString, samplerate, bitrate, bitdepth);

            if (hasLossless)
            {
                // For example, a quality string Q and a weight W give "Q (W)", while an empty
                // quality string gives just W.
                qualityString = string.IsNullOrEmpty(qualityString) ? lossless : qualityString + " (" + lossless + ")";
            }

            if (!string.IsNullOrWhiteSpace(qualityString))
            {
                return new InformationValue(localisedTag, qualityString.Trim());
            }

            return null;
        }

        /// <summary>
        /// One row per distinct value, compared case-insensitively, and each row has its own search
        /// action for that value. Returns an empty array when the tag is absent.
        /// </summary>
        IEnumerable<IInformationValue> GetSearchableValues(IMediaMetadata metadata, ITag tag, ITag searchTag)
        {
            var mediaValue = metadata[tag];
            if (mediaValue != null)
            {
                var localisedTag = TagNameValueConverter.Convert(tag, textProvider);

                var searchValues = new List<IInformationValue>(mediaValue.Values.Count());

                foreach (var value in mediaValue.Values.Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    var action = GetSearchAction(metadata, value, searchTag);

                    searchValues.Add(new InformationValue(localisedTag, value, searchAction: action));
                }

                return searchValues;
            }
            else
            {
                return Array.Empty<IInformationValue>();
            }
        }

        /// <summary>
        /// Links by id only when both the album title and a linked album id exist; otherwise the
        /// row gets a search action. The search action is built even when there is no album title,
        /// but then GetSearchableInfo returns no rows.
        /// </summary>
        IEnumerable<IInformationValue> GetAlbumLink(IMediaMetadata metadata)
        {
            var albumTagValue = metadata[tagManager.Audio.AlbumTitle]?.Value;
            var hasAlbumTagValue = albumTagValue != null;

            var linkedAlbumId = linkToManager.GetLinkedAlbumId(metadata);
            var hasLinkedAlbumId = !string.IsNullOrEmpty(linkedAlbumId);

            if (!hasAlbumTagValue || !hasLinkedAlbumId)
            {
                var action = GetSearchAction(metadata, albumTagValue!, tagManager.Audio.Album);
                return GetSearchableInfo(metadata, tagManager.Audio.AlbumTitle, action);
            }
            else
            {
                var action = linkActionFactory(EFetchByIdType.EFetchByIdAlbum, linkedAlbumId);
                return GetLinkedInfo(metadata, tagManager.Audio.AlbumTitle, action);
            }
        }

        /// <summary>
        /// Returns no rows when the tag has no value. Without a linked artist id, each distinct
        /// value becomes a row that searches the artist tag.
        /// </summary>
        IEnumerable<IInformationValue> GetArtistLink(IMediaMetadata metadata, ITag artistTag)
        {
            var value = metadata[artistTag]?.Value;
            var hasValue = value != null;

            if (!hasValue)
            {
                return Array.Empty<IInformationValue>();
            }

            var linkedArtistId = linkToManager.GetLinkedArtistId(metadata);
            if (String.IsNullOrEmpty(linkedArtistId))
            {
                return GetSearchableValues(metadata, artistTag, tagManager.Audio.Artist);
            }
            else
            {
                var action = linkActionFactory(EFetchByIdType.EFetchByIdArtist, linkedArtistId);
                return GetLinkedInfo(metadata, tag: artistTag, action);
            }
        }

        /// <summary>
        /// Metadata that is not a datum searches with an empty id and the track type. A datum
        /// supplies its browse id, which is null when that tag is missing, and its first type.
        /// </summary>
        Action GetSearchAction(IMediaMetadata metadata, string searchTerm, ITag searchTag)
        {
            var id = string.Empty;
            ITag searchType = tagManager.Audio.Track;
            if (metadata is IMediaDatum datum)
            {
                id = datum[tagManager.Browse.Id]?.Value;
                searchType = datum.Type.Any() ? datum.Type.FirstOrDefault() : tagManager.Audio.Track;
            }

            // The artwork URI is resolved at default quality and passed along with the search.
            var artworkUri = MediaMetadataArtworkValueConverter.Convert(metadata, EDesiredArtworkQuality.Default, false, tagManager);

            return searchActionFactory(searchTag, searchType, id, searchTerm, artworkUri);
        }

        /// <summary>
        /// These wrappers differ only in which of format function, display tag, link action and
        /// search action they pass to DoGetInfo.
        /// </summary>
        IEnumerable<IInformationValue> GetInfo(IMediaMetadata metadata, ITag tag)
            => DoGetInfo(metadata, tag, formatFunc: null, displayTag: null, linkAction: null, searchAction: null);

        IEnumerable<IInformationValue> GetInfoWithDisplayTag(IMediaMetadata metadata, ITag tag, ITag displayTag)
            => DoGetInfo(metadata, tag, formatFunc: null, displayTag: displayTag, linkAction: null, searchAction: null);

        IEnumerable<IInformationValue> GetFormattedInfo(IMediaMetadata metadata, ITag tag, Func<string?, string> formatFunc)
            => DoGetInfo(metadata, tag, formatFunc, displayTag: null, linkAction: null, searchAction: null);

        IEnumerable<IInformationValue> GetLinkedInfo(IMediaMetadata metadata, ITag tag, Action linkAction)
            => DoGetInfo(metadata, tag, formatFunc: null, displayTag: null, linkAction, searchAction: null);

        IEnumerable<IInformationValue> GetSearchableInfo(IMediaMetadata metadata, ITag tag, Action searchAction)
            => DoGetInfo(metadata, tag, formatFunc: null, displayTag: null, linkAction: null, searchAction);

        /// <summary>
        /// The label comes from displayTag when given, while the values always come from tag. The
        /// result is lazy and is evaluated again on each enumeration. For example, values "Rock",
        /// "rock" and " " give a single "Rock" row, because case-insensitive duplicates after the
        /// first are dropped and blank results are filtered out.
        /// </summary>
        IEnumerable<IInformationValue> DoGetInfo(IMediaMetadata metadata, ITag tag, Func<string?, string>? formatFunc, ITag? displayTag, Action? linkAction, Action? searchAction)
        {
            var tagToUse = displayTag ?? tag;
            var tagValues = metadata[tag]?.Values ?? Array.Empty<string>();
            var localisedTag = TagNameValueConverter.Convert(tagToUse, textProvider);

            return tagValues.Distinct(StringComparer.OrdinalIgnoreCase).Select(val =>
            {
                var formattedValue = formatFunc != null ? formatFunc(val) : val;

                if (!string.IsNullOrWhiteSpace(formattedValue))
                {
                    return new InformationValue(localisedTag, formattedValue, linkAction, searchAction);
                }

                return null;
            }).Where(x => x != null);
        }
        void AddUriInfo(List<IInformationValue> values, IMediaMetadata metadata)
        {
            // Deezer and Airable radio items never show URI or artwork file rows.
            if (metadata.IsFromDeezer() || metadata.IsFromAirableRadio())
            {
                return;
            }

            values.AddRange(GetInfo(metadata, tagManager.Audio.Uri));
            values.AddRange(GetInfo(metadata, tagManager.Audio.Artwork));
            values.AddRange(GetInfo(metadata, tagManager.Audio.AlbumArtworkFilename));
            values.AddRange(GetInfo(metadata, tagManager.Audio.AlbumArtworkCodec));
        }

        /// <summary>
        /// The kHz suffix must end the string exactly. For example, "44.1kHz" becomes 44.1, which
        /// is multiplied to 44100. Values are parsed with the invariant culture and thousands
        /// separators are allowed, so "44,100" also gives 44100. Unparseable input gives 0.
        /// </summary>
        static double ParseDoubleFromTag(IMediaMetadata metadata, ITag tag)
        {
            double value = 0;
            var strValue = metadata[tag]?.Value ?? string.Empty;

            var isKiloHertz = strValue.EndsWith(kKilohertzPostfix); //legacy fugzilla style, 44.1kHz related to sample rate specified in tracks such as PCM files
            if (isKiloHertz)
            {
                strValue = strValue.Substring(0, strValue.Length - kKilohertzPostfix.Length);
            }

            double.TryParse(strValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);

            if (isKiloHertz)
            {
                value *= 1000.0;
            }

            return value;
        }

        /// <summary>
        /// The kHz suffix is replaced with "000" rather than multiplied. So "48kHz" gives 48000,
        /// but "44.1kHz" becomes "44.1000", which fails to parse and gives 0. Blank input also
        /// gives 0.
        /// </summary>
        static uint ParseUintFromTag(IMediaMetadata metadata, ITag tag)
        {
            uint value = 0;
            var strValue = metadata[tag]?.Value ?? string.Empty;
            if (strValue.Contains(kKilohertzPostfix))
            {
                strValue = strValue.Replace(kKilohertzPostfix, "000");
            }

            if (!string.IsNullOrWhiteSpace(strValue))
            {
                uint.TryParse(strValue, out value);
            }

            return value;
        }

        /// <summary>
        /// The value is treated as milliseconds. Null or non-numeric input returns an empty string,
        /// and DoGetInfo then drops that row as blank.
        /// </summary>
        static string FormatDuration(string? tagValue)
        {
            if (!uint.TryParse(tagValue ?? string.Empty, out uint milliseconds))
            {
                return String.Empty;
            }

            return TimeInMinutesAndSecondsValueConverter.Convert(milliseconds);
        }
    }
}
