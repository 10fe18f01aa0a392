/*
 * Turns Airable API objects into MediaDatum entries for a browse tree. CreateContainer switches on
 * the object's ItemType string and casts to the matching concrete type, and unrecognised types get
 * a placeholder. Each builder asks browseTreeSupport for the datum, then adds a title, filtered
 * artwork, a browse link and, where allowed, pin information. The four fields set by the
 * constructor are shared by every builder. disableContainerPins only affects directories and
 * listings; radio stations are pinned whenever they have a URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Airable.V1.Objects;

using Directory = Airable.V1.Objects.Directory;

using CyreTro.Os.App;
using CyreTro.Os.App.Pins;
using CyreTro.MediaEndpoint.Support;

namespace Airable.MediaEndpoint.V1
{
    public class AirableMediaDatumFactoryV1 : IAirableMediaDatumFactory
    {
        /// <summary>
        /// Both width and height must be strictly greater than this, so a 128x128 image is dropped
        /// while a 129x200 one is kept.
        /// </summary>
        private const int kMinArtworkSizeCutoff = 128;
        public AirableMediaDatumFactoryV1(ITagManager tagManager, string deviceId, IBrowseTreeSupport browseTreeSupport, bool disableContainerPins)
        {
            this.deviceId = deviceId;
            this.tagManager = tagManager;
            this.browseTreeSupport = browseTreeSupport;
            this.disableContainerPins = disableContainerPins;
        }

        public IMediaDatum CreateContainer(IAirableObject obj, int index)
        {
            // The cast in each case assumes ItemType agrees with the object's runtime class; if
            // they disagree the cast throws InvalidCastException.
            switch (obj.ItemType)
            {
            case "directory":
                return CreateContainerFromDirectory((Directory)obj);
            case "filter":
                return CreateFilter((Filter)obj);
            case "language":
                return CreateLanguage((Language)obj);
            case "listing":
                return CreateContainerFromListing((Listing)obj);
            case "place":
                return CreatePlace((Place)obj);
            case "radio":
                return CreateRadio((Radio)obj);
            default:
                return CreateUnknownContainer(obj);
            }
        }

        public IMediaDatum CreateFilter(Filter filter)
        {
            return CreateContainerFromGenericItem(filter.ServiceId, filter.ItemId, filter.Title, filter.Url);
        }

        public IMediaDatum CreateLanguage(Language language)
        {
            return CreateContainerFromGenericItem(language.ServiceId, language.ItemId, language.Title, language.Url);
        }

        public IMediaDatum CreatePlace(Place place)
        {
            return CreateContainerFromGenericItem(place.ServiceId, place.ItemId, place.Title, place.Url);
        }

        /// <summary>
        /// Filters, languages and places all come through here and get only a title and a link,
        /// with no artwork and no pin.
        /// </summary>
        public IMediaDatum CreateContainerFromGenericItem(string serviceId, string itemId, string title, string url)
        {
            MediaDatum datum = browseTreeSupport.CreateContainer(null, serviceId, itemId, new ITag[] { tagManager.Container.Title });

            datum.Add(tagManager.Container.Title, title);
            datum.Add(tagManager.Browse.Link, url);
            return datum;
        }

        public IMediaDatum CreateContainerFromListing(Listing listing)
        {
            MediaDatum datum = browseTreeSupport.CreateContainer(null, listing.ServiceId, listing.ItemId, new ITag[] { tagManager.Container.Title });

            datum.Add(tagManager.Container.Title, listing.Title);

            AddImageUrls(datum, tagManager.Container.Artwork, listing.Images);

            datum.Add(tagManager.Browse.Link, listing.Url);
            // The link tag above is added even when the URL is null or empty, but a pin needs both
            // the option off and a non-empty URL.
            if (!disableContainerPins && (string.IsNullOrEmpty(listing.Url) == false))
            {
                datum.AddPinInformation(tagManager, EPinType.Uri, listing.ServiceId, listing.Url, deviceId, null);
            }

            return datum;
        }

        public IMediaDatum CreateContainerFromDirectory(Directory directory)
        {
            MediaDatum datum = browseTreeSupport.CreateContainer(null, directory.ServiceId, directory.ItemId, new ITag[] { tagManager.Container.Title });

            datum.Add(tagManager.Container.Title, directory.Title);

            AddImageUrls(datum, tagManager.Container.Artwork, directory.Images);

            datum.Add(tagManager.Browse.Link, directory.Url);
            if (!disableContainerPins && (string.IsNullOrEmpty(directory.Url) == false))
            {
                datum.AddPinInformation(tagManager, EPinType.Uri, directory.ServiceId, directory.Url, deviceId, null);
            }

            return datum;
        }

        public IMediaDatum CreateUnknownContainer(IAirableObject obj)
        {
            MediaDatum datum = browseTreeSupport.CreateContainer(null, obj.ServiceId, obj.ItemId, new ITag[] { tagManager.Container.Title });

            // The placeholder title joins service id, item type and item id, e.g. "svc",
            // "podcast", "42" gives "svc-podcast-42".
            datum.Add(tagManager.Container.Title, string.Join("-", obj.ServiceId, obj.ItemType, obj.ItemId));

            return datum;
        }

        public IMediaDatum CreateRadio(Radio radio)
        {
            MediaDatum datum = browseTreeSupport.CreateRadioStation(null, radio.ItemId, null);

            datum.Add(tagManager.Container.Title, radio.Title);

            if (string.IsNullOrEmpty(radio.Slogan) == false)
            {
                datum.Add(tagManager.Radio.Slogan, radio.Slogan);
            }

            if (string.IsNullOrEmpty(radio.Description) == false)
            {
                datum.Add(tagManager.Audio.Description, radio.Description);
            }

            AddImageUrls(datum, tagManager.Container.Artwork, radio.Images);

            datum.Add(tagManager.Browse.Link, radio.Url);

            if (radio.Actions != null)
            {
                // The loop stops at the first action that is either a favourite or an unfavourite
                // action, so later ones are ignored. If neither kind is present, no favourite tags
                // are added.
                bool foundFavouriteAction = false;
                bool isUnfavourited = false;
                string favouriteActionUrl = string.Empty;

                for (int i = 0; i < radio.Actions.Count; ++i)
                {
                    var action = radio.Actions[i];
                    if (action.IsFavouriteAction())
                    {
                        foundFavouriteAction = true;
                        isUnfavourited = false;
                        favouriteActionUrl = action.Url;
                        break;
                    }

                    if (action.IsUnfavouriteAction())
                    {
                        foundFavouriteAction = true;
                        isUnfavourited = true;
                        favouriteActionUrl = action.Url;
                        break;
                    }
                }

                if (foundFavouriteAction)
                {
                    datum.Add(tagManager.Audio.Favourited, isUnfavourited.ToString());
                    // Stores the URL of whichever action the loop found.
                    datum.Add(tagManager.Browse.Favourites, favouriteActionUrl);
                }
            }

            // The null-conditional keeps a missing Place or Language from throwing, and the tag is
            // added only when a title is present.
            if (string.IsNullOrEmpty(radio.Place?.Title) == false)
            {
                datum.Add(tagManager.Audio.Location, radio.Place.Title);
            }
            if (string.IsNullOrEmpty(radio.Language?.Title) == false)
            {
                datum.Add(tagManager.Audio.Language, radio.Language.Title);
            }

            if (radio.Streams != null)
            {
                // A stream list that is present but empty marks the station Offline, while a null
                // list adds no availability tag.
                if (radio.Streams.Count <= 0)
                {
                    datum.Add(tagManager.Audio.Availability, "Offline");
                }
            }

            if (radio.Networks != null)
            {
                if (radio.Networks.Count > 0)
                {
                    foreach (var network in radio.Networks)
                    {
                        // Each network adds its own tag value, with the name and description
                        // joined by two HTML line breaks, e.g. "Name<br><br>Details".
                        string networkText = network.Name + "<br><br>" + network.Description;
                        datum.Add(tagManager.Radio.Network, networkText);
                    }
                }
            }

            // Unlike containers, this pin ignores disableContainerPins and passes the item id in
            // place of the URL.
            if (string.IsNullOrEmpty(radio.Url) == false)
            {
                /* can only pin this if url is provided */
                datum.AddPinInformation(tagManager, EPinType.Radio, radio.ServiceId, null, deviceId, radio.ItemId);
            }

            datum.Add(tagManager.Audio.Uri, radio.ServiceId + "://radio?version=1&radioId=" + radio.ItemId + "&deviceId=" + deviceId);

            return datum;
        }

        /// <summary>
        /// Images are sorted by ascending height, so artwork values are added smallest first. A
        /// null sequence adds nothing, and images at or below the size cutoff are skipped.
        /// </summary>
        private static void AddImageUrls(MediaDatum datum, ITag artworkTag, IEnumerable<Image> images)
        {
            if (images != null)
            {
                foreach (var item in images.OrderBy(x => x.Height))
                {
                    if (item.Height > kMinArtworkSizeCutoff 
                        && item.Width > kMinArtworkSizeCutoff)
                    {
                        datum.Add(artworkTag, item.Url);
                    }
                }
            }
        }

        private readonly string deviceId;
        private readonly ITagManager tagManager;
        private readonly bool disableContainerPins;
        private readonly IBrowseTreeSupport browseTreeSupport;
    }
}
