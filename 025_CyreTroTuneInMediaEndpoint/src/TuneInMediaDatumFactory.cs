/*
 * Turns parsed directory entries (bodies, children, schedules and topics) into media datums for a
 * browse tree, and fills in extra tags on existing radio and program datums. Each Create method
 * collects id, key, link and hint strings into a dictionary and asks browseTreeSupport to create a
 * node of the chosen kind. It then adds tag values whose keys come from tagManager. Playable
 * entries get a stream URI from CreateStreamableLink and, where the kind allows, a pin built from
 * that URI. The two AddTo methods mostly fill only tags that are still missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CyreTro.TuneIn.MediaEndpoint.Utils;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;
using CyreTro.MediaEndpoint.Support;
using System.Linq;

namespace CyreTro.TuneIn.MediaEndpoint
{
    public class TuneInMediaDatumFactory
    {
        /// <summary>
        /// Both collaborators are kept for the object's lifetime. The culture is captured once
        /// here, so later changes to the thread's current culture do not change how TryAddPublished
        /// reads day and month names.
        /// </summary>
        public TuneInMediaDatumFactory(ITagManager tagManager, IBrowseTreeSupport browseTreeSupport)
        {
            this.tagManager = tagManager;
            this.browseTreeSupport = browseTreeSupport;
            CultureInfo = CultureInfo.CurrentCulture;
        }

        public IBrowseTreeSupport Support { get { return browseTreeSupport; } }

        /// <summary>
        /// Builds a plain browse container from a body entry. A sentinel text gives a bare
        /// placeholder. Otherwise the dictionary holds a key (falling back to the text), a link
        /// with a hint saying where it came from, and the id. The node is created without a parent,
        /// and both the container title and the audio title are set to the text.
        /// </summary>
        public IMediaDatum CreateContainer(IMediaDatum parentDatum, IBody body)
        {
            if (body.Text.Contains("No stations or shows available"))
            {
                // The placeholder carries no id, key or link, so it gives nothing further to
                // browse into.
                return CreateNullContainer(parentDatum, body);
            }

            var lri = new Dictionary<string, string>();
            var hasId = !string.IsNullOrEmpty(body.Id);
            var hasLink = !string.IsNullOrEmpty(body.Link);
            var hasKey = !string.IsNullOrEmpty(body.Key);
            var hasText = !string.IsNullOrEmpty(body.Text);

            // The key falls back to the display text. For example, a body with Text "Music" and no
            // Key is stored as key "Music".
            if (hasKey)
                lri.Add(kKey, body.Key);
            else if (hasText)
                lri.Add(kKey, body.Text);

            if (hasLink)
            {
                // The body's own link is stored with the "link-only" hint.
                lri.Add(kLink, body.Link.Encode());
                lri.Add(kHint, kLinkHint);
            }
            else
            {
                if (parentDatum != null)
                {
                    // With no link of its own, the entry takes its parent's link, if the parent
                    // hints carry one. It is marked with the "key" hint, which records that the
                    // link belongs to the parent and the key picks this entry under it.
                    var hints = new DatumBrowseHints(parentDatum);
                    if (hints.HasLink && !string.IsNullOrEmpty(hints.Link))
                    {
                        lri.Add(kLink, hints.Link.Encode());
                        lri.Add(kHint, kKeyHint);
                    }
                }
            }

            if (hasId)
                lri.Add(kId, body.Id);

            var datum = browseTreeSupport.CreateContainer(null, "body", body.Text, lri, tagManager.Container.Title);

            datum.Add(tagManager.Container.Title, body.Text);
            datum.Add(tagManager.Audio.Title, body.Text);

            // An entry with no id, link, key or text keeps just its titles. Artwork below needs an
            // id in any case.
            if (!hasId && !hasLink && !hasKey && !hasText)
                return datum;

            // Artwork is attached only to stations that have an id. Other containers show no image
            // even when the body supplies one.
            if (hasId && body.IsStation() && body.Image != null)
            {
                datum.Add(tagManager.Container.Artwork, body.Image);
                datum.Add(tagManager.Audio.Artwork, body.Image);
            }

            return datum;
        }

        /// <summary>
        /// Child entries carry no key or hint, only id and link. Unlike the body overload, artwork
        /// is added whenever an image string is present, whatever the entry's kind.
        /// </summary>
        public IMediaDatum CreateContainer(IMediaDatum parentDatum, IChild child)
        {
            var lri = new Dictionary<string, string>();
            var hasId = !string.IsNullOrEmpty(child.Id);
            var hasLink = !string.IsNullOrEmpty(child.Link);

            if (hasId)
                lri.Add(kId, child.Id);
            if (hasLink)
                lri.Add(kLink, child.Link.Encode());

            var datum = browseTreeSupport.CreateContainer(null, "child", child.Text, lri, tagManager.Container.Title);

            datum.Add(tagManager.Container.Title, child.Text);
            datum.Add(tagManager.Audio.Title, child.Text);
            if (!string.IsNullOrEmpty(child.Image))
            {
                datum.Add(tagManager.Container.Artwork, child.Image);
                datum.Add(tagManager.Audio.Artwork, child.Image);
            }

            return datum;
        }

        /// <summary>
        /// Sorts search results. The "Did you mean?" heading becomes an ordinary container. Entries
        /// with no id, key or link become placeholders. Stations and shows with an id become
        /// playable radio objects. Everything else becomes a container holding its id, key and
        /// link.
        /// </summary>
        public IMediaDatum CreateSearchResult(IMediaDatum parentDatum, IBody body)
        {
            if (body.Text == "Did you mean?")
            {
                return CreateContainer(parentDatum, body);
            }

            var lri = new Dictionary<string, string>();
            var hasId = !string.IsNullOrEmpty(body.Id);
            var hasKey = !string.IsNullOrEmpty(body.Key);
            var hasLink = !string.IsNullOrEmpty(body.Link);

            if (!hasId && !hasKey && !hasLink)
                return CreateNullContainer(parentDatum, body);

            if (hasId)
            {
                if (body.IsStation() || body.IsShow())
                {
                    return CreateRadioObject(parentDatum, body);
                }

                lri.Add(kId, body.Id);
            }

            if (hasKey)
                lri.Add(kKey, body.Key);
            if (hasLink)
                lri.Add(kLink, body.Link.Encode());
            var datum = browseTreeSupport.CreateContainer(null,  "child", body.Text, lri, tagManager.Container.Title);

            datum.Add(tagManager.Container.Title, body.Text);
            datum.Add(tagManager.Audio.Title, body.Text);

            return datum;
        }

        /// <summary>
        /// Creates a station, show or episode node under parentDatum, depending on the body's kind.
        /// It adds titles, the browse id and a current-track line (CurrentTrack takes precedence
        /// over Playing). When a link exists, it stores the rewritten stream URI and derives a pin
        /// path from it. A pin is attached only to stations (Station type) and shows (Program
        /// type), so episodes from this overload never get one.
        /// </summary>
        public IMediaDatum CreateRadioObject(IMediaDatum parentDatum, IBody body)
        {
            MediaDatum datum = null;
            string path = null;

            var lri = new Dictionary<string, string>();
            if(!string.IsNullOrEmpty(body.Id))
            {
                lri.Add(kId, body.Id);
            }
            if (!string.IsNullOrEmpty(body.Link))
            {
                lri.Add(kLink, body.Link.Encode());
            }

            if (body.IsStation())
            {
                datum = browseTreeSupport.CreateRadioStation(parentDatum, body.Text, lri);
            }
            else if (body.IsShow())
            {
                datum = browseTreeSupport.CreateRadioShow(parentDatum, body.Text, lri);
            }
            else // Episode
            {
                // Anything that is neither a station nor a show is treated as an episode.
                datum = browseTreeSupport.CreateEpisode(parentDatum, body.Text, lri);
            }

            datum.Add(tagManager.Container.Title, body.Text);
            datum.Add(tagManager.Audio.Title, body.Text);

            if (!string.IsNullOrEmpty(body.Id))
                datum.Add(tagManager.Browse.Id, body.Id);

            if (!string.IsNullOrEmpty(body.CurrentTrack))
                datum.Add(tagManager.Audio.Track, body.CurrentTrack);
            else if (!string.IsNullOrEmpty(body.Playing))
                datum.Add(tagManager.Audio.Track, body.Playing);


            if (!string.IsNullOrEmpty(body.Link))
            {
                var formattedLink = CreateStreamableLink(body.Link);
                datum.Add(tagManager.Audio.Uri, formattedLink);
                path = PinHelpers.EncodeUrl(formattedLink);
            }

            // The preset flag is stored as bool.ToString() text, "True" or "False".
            datum.Add(tagManager.Audio.Favourited, body.isPreset.ToString());
            datum.Add(tagManager.System.Realm, "Radio Info");

            if (body.Image != null)
            {
                datum.Add(tagManager.Container.Artwork, body.Image);
                datum.Add(tagManager.Audio.Artwork, body.Image);
            }

            // Station is only the starting value. It matters only when a station or show sets
            // pinUri below.
            var pinType = EPinType.Station;
            string pinUri = null;

            if (path != null)
            {
                if (body.IsStation())
                {
                    pinType = EPinType.Station;
                    pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, new Dictionary<string, string>() { { "path", path } });
                }
                else if (body.IsShow())
                {
                    pinType = EPinType.Program;
                    pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, new Dictionary<string, string>() { { "path", path } });
                }
            }

            if (pinUri != null)
            {
                datum.Add(tagManager.Pins.Mode, kPinMode);
                datum.Add(tagManager.Pins.Type, pinType.ToTypeString());
                datum.Add(tagManager.Pins.Uri, pinUri);
            }

            return datum;
        }

        /// <summary>
        /// Same as the body overload, except the image check uses string emptiness, and an episode
        /// that has a link also gets a pin, typed as Station.
        /// </summary>
        public IMediaDatum CreateRadioObject(IMediaDatum parentDatum, IChild child)
        {
            MediaDatum datum = null;
            string path = null;

            var lri = new Dictionary<string, string>();
            if(!string.IsNullOrEmpty(child.Id))
            {
                lri.Add(kId, child.Id);
            }
            if (!string.IsNullOrEmpty(child.Link))
            {
                lri.Add(kLink, child.Link.Encode());
            }

            if (child.IsStation())
            {
                datum = browseTreeSupport.CreateRadioStation(parentDatum, child.Text, lri);
            }
            else if (child.IsShow())
            {
                datum = browseTreeSupport.CreateRadioShow(parentDatum, child.Text, lri);
            }
            else // Episode
            {
                datum = browseTreeSupport.CreateEpisode(parentDatum, child.Text, lri);
            }

            datum.Add(tagManager.Container.Title, child.Text);
            datum.Add(tagManager.Audio.Title, child.Text);

            if (!string.IsNullOrEmpty(child.Id))
                datum.Add(tagManager.Browse.Id, child.Id);

            if (!string.IsNullOrEmpty(child.Image))
            {
                datum.Add(tagManager.Container.Artwork, child.Image);
                datum.Add(tagManager.Audio.Artwork, child.Image);
            }

            if (!string.IsNullOrEmpty(child.CurrentTrack))
                datum.Add(tagManager.Audio.Track, child.CurrentTrack);
            else if (!string.IsNullOrEmpty(child.Playing))
                datum.Add(tagManager.Audio.Track, child.Playing);


            if (!string.IsNullOrEmpty(child.Link))
            {
                var formattedLink = CreateStreamableLink(child.Link);
                datum.Add(tagManager.Audio.Uri, formattedLink);
                path = PinHelpers.EncodeUrl(formattedLink);
            }

            datum.Add(tagManager.Audio.Favourited, child.isPreset.ToString());
            datum.Add(tagManager.System.Realm, "Radio Info");

            var pinType = EPinType.Station;
            string pinUri = null;

            if (path != null)
            {
                if (child.IsStation())
                {
                    pinType = EPinType.Station;
                    pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, new Dictionary<string, string>() { { "path", path} });
                }
                else if (child.IsShow())
                {
                    pinType = EPinType.Program;
                    pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, new Dictionary<string, string>() { { "path", path } });
                }
                else
                {
                    pinType = EPinType.Station;
                    pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, new Dictionary<string, string>() { { "path", path } });
                }
            }

            if (pinUri != null)
            {
                datum.Add(tagManager.Pins.Mode, kPinMode);
                datum.Add(tagManager.Pins.Type, pinType.ToTypeString());
                datum.Add(tagManager.Pins.Uri, pinUri);
            }

            return datum;
        }

        /// <summary>
        /// Creates a track node named by the schedule id. It records the duration text and a
        /// start-time label, the title, and the image when one is present. Only the hour and minute
        /// of StartUTC are used, with no time-zone conversion.
        /// </summary>
        public IMediaDatum CreateSchedule(IMediaDatum parentDatum, ISchedule schedule)
        {
            var datum = browseTreeSupport.CreateTrack(parentDatum, schedule.Id.ToString(), null);
            var start = schedule.StartUTC;

            datum.Add(tagManager.Audio.Duration, schedule.Duration.ToString());

            // Converts 24-hour to 12-hour clock. Hour 0 becomes 12 AM, 12 stays 12 PM, and 13
            // becomes 1. For example, StartUTC 13:30 produces "01:30PM UTC", and 00:05 produces
            // "12:05AM UTC".
            var hour = start.TimeOfDay.Hours >= 12 ? start.TimeOfDay.Hours - 12 == 0 ? 12 : start.TimeOfDay.Hours - 12 : start.TimeOfDay.Hours == 0 ? 12 : start.TimeOfDay.Hours;
            var period = start.TimeOfDay.Hours < 12 ? "AM" : "PM";
            datum.Add(tagManager.Audio.Track, string.Format("{0}:{1}{2} UTC", hour.ToString("00"), start.TimeOfDay.Minutes.ToString("00"), period));
            datum.Add(tagManager.Audio.Title, schedule.Title);

            if (!string.IsNullOrEmpty(schedule.Image))
            {
                datum.Add(tagManager.Audio.Artwork, schedule.Image);
            }

            return datum;
        }

        /// <summary>
        /// Creates an episode node from a podcast topic. The node name is the id, or the title when
        /// the id is null. The parent's title and host or artist are copied in, and SubText is read
        /// as either a publish date or a track line. A pin is added only for real topics that have
        /// a link.
        /// </summary>
        public IMediaDatum CreateTopic(IMediaDatum parentDatum, ITopic topic)
        {
            var isPreset = false;
            string path = null;

            var id = topic.Id == null ? topic.Title : topic.Id.ToString();
            var lri = new Dictionary<string, string>();

            // The "No podcasts available" sentinel gets no id in its dictionary and is never
            // pinned.
            if (topic.Title != "No podcasts available")
            {
                lri.Add(kId, topic.Id);
                isPreset = true;
            }
            if (!string.IsNullOrEmpty(topic.Link))
            {
                lri.Add(kLink, topic.Link.Encode());
            }

            var datum = browseTreeSupport.CreateEpisode(parentDatum, id, lri);

            datum.Add(tagManager.Audio.Title, topic.Title);
            // Zero or negative durations are left out rather than stored as "0".
            if (topic.Duration > 0)
            {
                datum.Add(tagManager.Audio.Duration, topic.Duration.ToString());
            }

            if (!string.IsNullOrEmpty(topic.Link))
            {
                var formattedLink = CreateStreamableLink(topic.Link);
                datum.Add(tagManager.Audio.Uri, formattedLink);
                path = PinHelpers.EncodeUrl(formattedLink);
            }

            if (parentDatum != null)
            {
                // Episode topics label the parent as podcast and host. Other topics label it as
                // album title and artist, and the value is read from the matching parent tag.
                var isEpisode = topic.Id.IsEpisode();

                var parentTag =  isEpisode ? tagManager.Audio.Podcast : tagManager.Audio.AlbumTitle;
                var artistTag = isEpisode ? tagManager.Radio.Host : tagManager.Audio.Artist;

                datum.Add(parentTag, parentDatum[tagManager.Audio.Title].Value);
                IMediaValue value = isEpisode ? parentDatum[tagManager.Radio.Host] : parentDatum[tagManager.Audio.Artist];
                if (value != null)
                {
                    datum.Add(artistTag, value.Value);
                }
            }

            if (!string.IsNullOrEmpty(topic.Image))
            {
                datum.Add(tagManager.Audio.Artwork, topic.Image);
            }

            // A literal "NULL" counts as absent. A SubText that parses as a date goes to
            // Published; any other text becomes the track line.
            if (!string.IsNullOrEmpty(topic.SubText) && topic.SubText != "NULL")
            {
                if (!TryAddPublished(datum, topic.SubText))
                {
                    datum.Add(tagManager.Audio.Track, topic.SubText);
                }
            }

            // Topic pins always use the Station type, whatever the topic is.
            if (isPreset && path != null)
            {
                var pinType = EPinType.Station;
                var pinQuery = new Dictionary<string, string> { { "path", path } };
                var pinUri = PinHelpers.BuildPinUri(kPinMode, pinType, pinQuery);

                datum.Add(tagManager.Pins.Mode, kPinMode);
                datum.Add(tagManager.Pins.Type, pinType.ToTypeString());
                datum.Add(tagManager.Pins.Uri, pinUri);
            }

            return datum;
        }

        /// <summary>
        /// Fills station details on a datum that must actually be a MediaDatum, since it is cast to
        /// that type. Favourited and Realm are added on every call, and the other tags only when
        /// they are still missing. Description defaults to an empty string. The track line is used
        /// when both track and artist are known; otherwise the artist slot holds the slogan or an
        /// empty string.
        /// </summary>
        public void AddToRadio(IMediaDatum radioDatum, IRadio radio)
        {
            var datum = (MediaDatum)radioDatum;

            datum.Add(tagManager.Audio.Favourited, radio.isPreset.ToString());

            if (radioDatum[tagManager.Audio.Description] == null)
            {
                var description = radio.Text ?? string.Empty;
                datum.Add(tagManager.Audio.Description, description);
            }

            if (!string.IsNullOrEmpty(radio.TuneInURL) && radioDatum[tagManager.Audio.Uri] == null)
            {
                datum.Add(tagManager.Audio.Uri, radio.TuneInURL);
            }
            if (!string.IsNullOrEmpty(radio.CurrentTrack) && !string.IsNullOrEmpty(radio.CurrentTrackArtist))
            {
                if (radioDatum[tagManager.Audio.Track] == null)
                {
                    datum.Add(tagManager.Audio.Track, string.Format("Now Playing: {0} ({1})", radio.CurrentTrack, radio.CurrentTrackArtist));
                }
            }
            else
            {
                if (radioDatum[tagManager.Audio.Artist] == null)
                {
                    datum.Add(tagManager.Audio.Artist, string.IsNullOrEmpty(radio.Slogan)? string.Empty : radio.Slogan);
                }
            }

            if (radioDatum[tagManager.Audio.Channels] == null)
            {
                // Location, two spaces, then frequency and band with no gap between them. For
                // example, "Boston", "90.9" and "FM" produce "Boston  90.9FM".
                datum.Add(tagManager.Audio.Channels, string.Format("{0}  {1}{2}", radio.Location, radio.Frequency, radio.Band));
            }

            datum.Add(tagManager.System.Realm, "Radio Info");
        }


        /// <summary>
        /// Fills show details on a datum that must be a MediaDatum. Favourited and Realm are always
        /// added. Hosts and description are added only when present and not already set. Duration
        /// is added whenever the datum has none, even if program.Duration is empty.
        /// </summary>
        public void AddToProgram(IMediaDatum programDatum, IProgram program)
        {
            var datum = (MediaDatum)programDatum;

            datum.Add(tagManager.Audio.Favourited, program.isPreset.ToString());
            if (!string.IsNullOrEmpty(program.Hosts) && datum[tagManager.Radio.Host] == null)
            {
                datum.Add(tagManager.Radio.Host, program.Hosts, true);
            }
            if (!string.IsNullOrEmpty(program.Description) && datum[tagManager.Audio.Description] == null)
            {
                datum.Add(tagManager.Audio.Description, program.Description);
            }
            if (datum[tagManager.Audio.Duration] == null)
            {
                datum.Add(tagManager.Audio.Duration, program.Duration);
            }

            datum.Add(tagManager.System.Realm, "Show Info");
        }

        /// <summary>
        /// Dictionary keys and hint values shared by every Create method. Public, so other code
        /// reading these dictionaries can use the same names.
        /// </summary>
        public const string kId = "id";
        public const string kKey = "key";
        public const string kLink = "link";
        public const string kHint = "hint";
        public const string kKeyHint = "key";
        public const string kLinkHint = "link-only";
        /// <summary>
        /// Appended as the formats query value by CreateStreamableLink when a tune link lacks one.
        /// </summary>
        public const string kSupportedFormats = "mp3,aac,ogg,hls";

        /// <summary>
        /// Bare placeholder with only an audio title and no id, key or link. The parent argument is
        /// not passed on.
        /// </summary>
        private IMediaDatum CreateNullContainer(IMediaDatum parentDaum, IBody body)
        {
            var datum = browseTreeSupport.CreateContainer(null, "body", body.Text);
            datum.Add(tagManager.Audio.Title, body.Text);
            return datum;
        }

        /// <summary>
        /// Only links that contain the tune endpoint substring are rewritten; all others are
        /// returned unchanged. The query is parsed without its leading '?' and gains the formats
        /// list if it has none. It is then rejoined as key=value pairs on the same scheme, host and
        /// path. For example, a query id=s1 gains formats=mp3,aac,ogg,hls.
        /// </summary>
        private string CreateStreamableLink(string link)
        {
            if (!link.Contains(kTuneInStreamLink))
            {
                return link;
            }

            var uri = new Uri(link);
            var query = Lri.ParseQuery(uri.Query.Trim(new char[] { '?' }));

            if (!query.ContainsKey(kFormatStr))
            {
                query.Add( kFormatStr, kSupportedFormats );
            }

            var updatedQuery = string.Join("&", query.Select(kvp => kvp.Key + "=" + kvp.Value));
            var ub = new UriBuilder(link) { Query = updatedQuery };

            return ub.Uri.ToString();
        }

        private CultureInfo CultureInfo { get; }

        /// <summary>
        /// Tries the listed exact formats in order, then the words today and yesterday in any
        /// letter case. On success it stores the date in round-trip "o" form under Published and
        /// returns true. Returning false makes the caller use the text as a track line instead.
        /// </summary>
        private bool TryAddPublished(MediaDatum datum, string timestamp)
        {
            DateTime published;
            var trimmed = timestamp.Trim();

            // AssumeUniversal without AdjustToUniversal turns the parsed UTC value into local
            // time, so the "o" text carries the local offset. The formats without a year fall back
            // to the current year.
            var styles = DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeUniversal;

            // e.g. Thursday Aug 30; 17 Jun 2016
            var formats = new[] { "dddd MMM d", "dd MMM yyyy", "d MMM yyyy" };

            foreach (var format in formats)
            {
                if (DateTime.TryParseExact(trimmed, format, CultureInfo.DateTimeFormat, styles, out published))
                {
                    datum.Add(tagManager.Audio.Published, published.ToString("o"));
                    return true;
                }
            }

            if (trimmed.ToLower().Equals("today"))
            {
                // DateTime.Today is local midnight, so relative words resolve against the device's
                // local date.
                datum.Add(tagManager.Audio.Published, DateTime.Today.ToString("o"));
                return true;
            }

            if (trimmed.ToLower().Equals("yesterday"))
            {
                var published2 = DateTime.Today.AddDays(-1);
                datum.Add(tagManager.Audio.Published, published2.ToString("o"));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Supplies the tag keys used for every datum.Add call in this class.
        /// </summary>
        private readonly ITagManager tagManager;
        /// <summary>
        /// Creates every node, and chooses the node kind from the method called on it.
        /// </summary>
        private readonly IBrowseTreeSupport browseTreeSupport;

        /// <summary>
        /// Used both as the pin mode tag and as the mode given to BuildPinUri, so each pin built
        /// here shares this value.
        /// </summary>
        private const string kPinMode = "tunein";
        private const string kFormatStr = "formats";
        /// <summary>
        /// A substring match anywhere in the link decides whether CreateStreamableLink rewrites it.
        /// </summary>
        private const string kTuneInStreamLink = "opml.radiotime.com/Tune.ashx";
    }
}
