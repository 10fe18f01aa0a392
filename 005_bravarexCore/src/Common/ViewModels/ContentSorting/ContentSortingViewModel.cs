/*
 * Builds the sort-option picker and stores the user's choice. OnInitialized turns the tag ids from
 * the parameters into option view models, one per recognised tag and in the given order. When an
 * option is picked, the command derives an endpoint key from the container datum, dispatches a
 * sorting preference under that key and navigates back. ContentSortingMapper converts between tags
 * and sort options through one fixed table.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Commands;
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.ContentSorting
{
    internal static class ContentSortingMapper
    {
        /// <summary>
        /// Declared before kMap on purpose: static field initialisers run in source order, so
        /// moving this below kMap would leave it null while the table is built.
        /// </summary>
        static readonly ITagManager tagManager = new TagManager();

        /// <summary>
        /// Both EContentSortingOption and ITag are integers.
        /// This conversion table quickly allows us to get either EContentSortingOption from an ITag or vice versa,
        /// if said pair exists.
        /// </summary>
        static readonly IReadOnlyDictionary<ITag, EContentSortingOption> kMap = new Dictionary<ITag, EContentSortingOption>
        {
            { tagManager.Audio.Album, EContentSortingOption.ByAlbum },
            { tagManager.Audio.Artist, EContentSortingOption.ByArtist },
            { tagManager.Audio.Track, EContentSortingOption.ByTrack },
            { tagManager.Playlist.PlaylistTitle, EContentSortingOption.ByPlaylistName },
            { tagManager.Playlist.Created, EContentSortingOption.ByPlaylistDateCreated },
            { tagManager.Playlist.LastModified, EContentSortingOption.ByLastModified },
            { tagManager.Audio.Published, EContentSortingOption.ByReleaseDate },
            { tagManager.Audio.PurchasedAt, EContentSortingOption.ByPurchaseDate },
            {tagManager.Audio.FavouritedAt, EContentSortingOption.ByDateAdded },
        };

        /// <summary>
        /// I don't expect this to happen, but just in case.
        /// </summary>
        public static EContentSortingOption ToOption(ITag tag)
        {
            // Any tag missing from the table maps to None instead of throwing.
            if (!kMap.TryGetValue(tag, out var tagValue))
            {
                return EContentSortingOption.None;
            }

            return tagValue;
        }

        /// <summary>
        /// All sort options set by user should be covered by kMap. They will be non-null.
        /// </summary>
        public static ITag? FromOption(EContentSortingOption option)
        {
            // A linear scan of the nine pairs that returns the first key with a matching value.
            // Each value occurs once in the table, so there is at most one match, and None or
            // Default returns null.
            foreach (var pair in kMap)
            {
                if (pair.Value == option)
                {
                    return pair.Key;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Immutable bundle passed from the navigation handler into Prepare. ContainerDatum supplies
    /// the sorting key, and OptionTagIds decides which options appear and in what order.
    /// </summary>
    public class ContentSortingViewModelParams : IContentSortingViewModelParams
    {
        public ContentSortingViewModelParams(string sourceHandler, string routeSegment, IMediaDatum? containerDatum,
            int[] optionTagIds)
        {
            SourceHandler = sourceHandler;
            RouteSegment = routeSegment;
            ContainerDatum = containerDatum;
            OptionTagIds = optionTagIds;
        }

        public string SourceHandler { get; }
        public string RouteSegment { get; }
        public IMediaDatum? ContainerDatum { get; }
        public int[] OptionTagIds { get; }
    }

    public class ContentSortingViewModel : BravarexViewModelBase<IContentSortingViewModelParams>, IContentSortingViewModel
    {
        /// <summary>
        /// Stays null until OnInitialized assigns the built list.
        /// </summary>
        IReadOnlyList<IContentSortingOptionViewModel> sortingOptions = null!;

        public IReadOnlyList<IContentSortingOptionViewModel> SortingOptions
        {
            get => sortingOptions;
            // SetProperty raises the change notification that the bound view uses to refresh.
            private set => SetProperty(ref sortingOptions, value);
        }

        public IMvxCommand<IContentSortingOptionViewModel> CommandSetNewSortingOption { get; }

        /// <summary>
        /// Tags from this manager are compared with == against those looked up by id in
        /// OnInitialized.
        /// </summary>
        private readonly ITagManager tagManager = new TagManager();

        public ContentSortingViewModel() : base()
        {
            // Picking an option needs ContainerDatum. The endpoint key is empty for an artist
            // section that is from neither Qobuz nor TIDAL, and the assert catches that case. The
            // preference is dispatched before navigating back so it is stored when the previous
            // screen resumes.
            CommandSetNewSortingOption = new MvxCommand<IContentSortingOptionViewModel>(optionVm =>
            {
                var sortingKey = ContentSortingEndpointKeyFactory.GetEndpointKeyFor(Parameters.ContainerDatum!);
                Do.Assert(!string.IsNullOrEmpty(sortingKey));

                store.Dispatch(new Browse.Store.SetSortingPreference(optionVm.Option, sortingKey));
                CommandNavigateBack.Execute();             
            });
        }

        public override void OnInitialized()
        {
            var list = new List<IContentSortingOptionViewModel>();

            foreach (var tagId in Parameters.OptionTagIds)
            {
                // Each int id is cast to uint for the tag lookup.
                var tag = tagManager[(uint)tagId];

                // Playlist track order is shown as "Playlist Order" and applies the Default
                // option.
                if (tag == tagManager.Playlist.Track)
                {
                    list.Add(ByPlaylistOrderOption);
                }
                else if (tag == tagManager.Audio.FavouritedAt)
                {
                    list.Add(ByDateAddedOption);
                }
                else if (tag == tagManager.Audio.Published)
                {
                    list.Add(ByReleaseDateOption);
                }
                else if (tag == tagManager.Audio.Album)
                {
                    list.Add(ByAlbumsOption);
                }
                else if (tag == tagManager.Audio.Type)
                {
                    // The Type tag reuses the ByAlbum option under a plain "Name" label.
                    list.Add(ByEPOrSingleOption);
                }
                else if (tag == tagManager.Audio.Artist)
                {
                    list.Add(ByArtistsOption);
                }
                else if (tag == tagManager.Audio.Track)
                {
                    list.Add(ByTrackOption);
                }
                else if (tag == tagManager.Audio.PurchasedAt)
                {
                    list.Add(ByPurchaseDateOption);
                }
                else if (tag == tagManager.Playlist.LastModified)
                {
                    list.Add(ByLastUpdatedOption);
                }
                else if (tag == tagManager.Playlist.PlaylistTitle)
                {
                    list.Add(ByPlaylistNameOption);
                }
                else if (tag == tagManager.Playlist.Created)
                {
                    list.Add(ByDateCreatedOption);
                }
                else if (tag == tagManager.Browse.Popular)
                {
                    list.Add(ByPopularityOption);
                }
                else
                {
                    // An unrecognised id adds no option, so the list can end up shorter than
                    // OptionTagIds.
                    Do.DebugAssert(false, "Unknown tag -> sort option mapping.");
                }
            }

            // Assigned once after the loop, so only a single change notification is raised.
            SortingOptions = list;
        }

        /// <summary>
        /// Each of these properties builds a new instance on every read, taking the localised title
        /// (the second argument is the fallback text), an image name and the option applied when
        /// picked.
        /// </summary>
        ContentSortingOptionViewModel ByPlaylistOrderOption => new(
            textProvider.Text("SortingOptions.PlaylistOrder", "Playlist Order"), "list.bullet",
            EContentSortingOption.Default);

        ContentSortingOptionViewModel ByDateAddedOption => new(
            textProvider.Text("SortingOptions.DateAdded", "Date added"), "calendar.badge.plus", EContentSortingOption.ByDateAdded);

        ContentSortingOptionViewModel ByReleaseDateOption => new(
            textProvider.Text("SortingOptions.ReleaseDate", "Release date"), "calendar", EContentSortingOption.ByReleaseDate);

        ContentSortingOptionViewModel ByAlbumsOption => new(
            textProvider.Text("SortingOptions.Albums", "Album name"), "smallcircle.fill.circle.fill", EContentSortingOption.ByAlbum);

        ContentSortingOptionViewModel ByEPOrSingleOption => new(
            textProvider.Text("SortingOptions.EPsOrSingleName", "Name"), "smallcircle.fill.circle.fill", EContentSortingOption.ByAlbum);

        ContentSortingOptionViewModel ByArtistsOption => new(
            textProvider.Text("SortingOptions.Artists", "Artist name"), "person.crop.circle", EContentSortingOption.ByArtist);

        ContentSortingOptionViewModel ByTrackOption => new(
            textProvider.Text("SortingOptions.Track", "Track name"), "music.note", EContentSortingOption.ByTrack);

        ContentSortingOptionViewModel ByPurchaseDateOption => new(
            textProvider.Text("SortingOptions.PurchaseDate", "Purchase date"), "calendar.badge.plus", EContentSortingOption.ByPurchaseDate);

        ContentSortingOptionViewModel ByLastUpdatedOption => new(
            textProvider.Text("SortingOptions.LastUpdated", "Last updated"), "calendar.badge.plus", EContentSortingOption.ByLastModified);

        ContentSortingOptionViewModel ByPlaylistNameOption => new(
            textProvider.Text("SortingOptions.PlaylistName", "Playlist name"), "music.note.list", EContentSortingOption.ByPlaylistName);

        ContentSortingOptionViewModel ByDateCreatedOption => new(
            textProvider.Text("SortingOptions.DateCreated", "Date created"), "calendar", EContentSortingOption.ByPlaylistDateCreated);

        /// <summary>
        /// Popularity also applies Default, so it and playlist order store the same preference
        /// value.
        /// </summary>
        ContentSortingOptionViewModel ByPopularityOption => new(
            textProvider.Text("SortingOptions.Popularity", "Popularity"), "list.star", EContentSortingOption.Default);
    }
}
