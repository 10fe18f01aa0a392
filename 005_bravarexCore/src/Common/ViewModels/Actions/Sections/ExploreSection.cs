/*
 * Builds the Explore section of an actions menu: a short list of info and navigation actions for
 * either a single selected media item or a preset source such as the queue, radio or now playing.
 * Each UpdateActionsFor overload works out an info action kind and linked album and artist
 * navigation actions, then UpdateActionList refills the shared actions list and raises a change
 * notification for Actions. The navigation callbacks read the endpoint id field when they run, so
 * UpdateMediaEndpointId also affects actions that were already built.
 */
using bravarex.Core.Browse;
using bravarex.Core.Common.ViewModels.Actions.Model;
using bravarex.Core.Navigation;
using bravarex.Core.Support.Extensions;
using MvvmCross;
using MvvmCross.ViewModels;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;

namespace bravarex.Core.Common.ViewModels.Actions.Sections;

/// <summary>
/// Serves as both a plain and an owned actions section; the list it exposes is rebuilt in place on
/// every update.
/// </summary>
internal class ExploreSection : MvxViewModel, IActionsSectionViewModel, IOwnedActionsSectionViewModel
{
    private readonly UiActionFactory actionFactory;
    private readonly List<IUiAction> actions;
    private readonly ILocalisedTextProvider textProvider;
    private readonly ITagManager tagManager;
    private readonly ILinkToManager linkToManager;
    /// <summary>
    /// Not readonly because UpdateMediaEndpointId replaces it after construction.
    /// </summary>
    private string mediaEndpointId;

    public ExploreSection(string mediaEndpointId, ITagManager tagManager, UiActionFactory actionFactory, ILocalisedTextProvider textProvider, ILinkToManager linkToManager)
    {
        this.mediaEndpointId = mediaEndpointId;
        this.textProvider = textProvider;
        this.actionFactory = actionFactory;
        this.linkToManager = linkToManager;
        // A null tag manager falls back to resolving one from the MvvmCross IoC container.
        this.tagManager = tagManager ?? Mvx.IoCProvider.Resolve<ITagManager>();

        // Starts with capacity 1 but holds up to three actions: info, album and artist.
        this.actions = new List<IUiAction>(1);
        // The title is resolved once here and does not follow later text changes.
        this.Title = textProvider.Text("Actions.Section.Explore.Title", "Explore");
    }

    public string Title { get; }

    /// <summary>
    /// Returns the live list, so callers see its contents change after each update and should
    /// listen for the Actions property change.
    /// </summary>
    public IReadOnlyList<IUiAction> Actions { get { return this.actions; } }

    public void UpdateActionsFor(IEnumerable<IMediaDatum> datums)
    {
        IUiAction infoAction = null;
        IUiAction navAlbum = null;
        IUiAction navArtist = null;

        // Only a single selection yields actions; for an empty or multi-item selection all three
        // stay null, so the list is cleared and the change is still raised.
        if (datums.Count() == 1)
        {
            // Single enumerates the sequence a second time, so the source must give the same one
            // item again.
            IMediaDatum datum = datums.Single();

            EInfoActionType infoType = this.GetInfoActionType(datum);
            infoAction = this.CreateInfoAction(infoType, datum);

            (navAlbum, navArtist) = this.GetNavigationActions(datum);
        }

        this.UpdateActionList(new IUiAction[] { infoAction, navAlbum, navArtist });
    }

    public void UpdateActionsFor(string source, IMediaPreset preset)
    {
        // Sources are matched by exact string; any other source leaves infoType as None and
        // produces only navigation actions.
        bool isQueue = source == "preset.Queue";
        bool isRadio = source == "preset.Radio";
        bool isNowPlaying = source == "preset.NowPlaying";

        EInfoActionType infoType = EInfoActionType.None;
        if (isQueue || isNowPlaying)
        {
            infoType = EInfoActionType.Track;
        }
        else if (isRadio)
        {
            infoType = EInfoActionType.Radio;
        }

        (IUiAction navAlbum, IUiAction navArtist) = this.GetNavigationActions(preset, isQueue || isNowPlaying);

        // None is filtered out here because GetInfoDetails has no caption for it.
        IUiAction infoAction = (infoType != EInfoActionType.None) ? this.CreateInfoAction(infoType, source, preset) : null;

        this.UpdateActionList(new IUiAction[] { infoAction, navAlbum, navArtist });
    }

    /// <summary>
    /// Each action is built only when the link manager returns a non-empty id; otherwise that tuple
    /// slot is null and UpdateActionList drops it.
    /// </summary>
    public (IUiAction navAlbum, IUiAction navArtist) GetNavigationActions(IMediaMetadata metadata, bool isQueueOrNowPlaying = false)
    {
        IUiAction navigateAlbum = null;
        // The id is captured by the callback below at build time, while the endpoint id is read at
        // run time.
        string albumIdPtr = this.linkToManager.GetLinkedAlbumId(metadata);
        if (!String.IsNullOrEmpty(albumIdPtr))
        {
            string type = ENavigateActionType.Album.ToActionType();
            string caption = this.textProvider.Text("Action.Navigate.Album", "View album");
            Action request = this.actionFactory.CreateAction(type, (src) =>
            {
                // The flag passed in is forwarded so the link manager can treat queue and now
                // playing navigation differently.
                this.linkToManager.DoNavigateToLinkedItem(src, this.mediaEndpointId, EFetchByIdType.EFetchByIdAlbum, albumIdPtr, isQueueOrNowPlaying);
            });

            navigateAlbum = new UiAction(caption, "smallcircle.fill.circle.fill", type, request);
        }

        IUiAction navigateArtist = null;
        string artistIdPtr = this.linkToManager.GetLinkedArtistId(metadata);
        if (!String.IsNullOrEmpty(artistIdPtr))
        {
            string type = ENavigateActionType.Artist.ToActionType();
            string caption = this.textProvider.Text("Action.Navigate.Artist", "View artist");
            Action request = this.actionFactory.CreateAction(type, (src) =>
            {
                this.linkToManager.DoNavigateToLinkedItem(src, this.mediaEndpointId, EFetchByIdType.EFetchByIdArtist, artistIdPtr, isQueueOrNowPlaying);
            });

            navigateArtist = new UiAction(caption, "person.crop.circle", type, request);
        }

        return (navigateAlbum, navigateArtist);
    }

    public void UpdateMediaEndpointId(string newEndpointId)
    {
        this.mediaEndpointId = newEndpointId;
    }

    // Internals

    private void UpdateActionList(IEnumerable<IUiAction> actions, bool eventOut = true)
    {
        // Clearing first keeps the list to the latest selection, and adding in array order keeps
        // info before album before artist.
        this.actions.Clear();

        foreach (IUiAction action in actions)
        {
            if (action == null)
                continue;

            this.actions.Add(action);
        }

        // Every shown caller uses the default, so each update notifies bindings.
        if (eventOut)
        {
            this.RaisePropertyChanged("Actions");
        }
    }

    /// <summary>
    /// Checks run in order and the first match wins, so an item reporting more than one kind takes
    /// the earliest; anything matching none is treated as a container. Episodes map to Podcast, so
    /// the Episode kind never comes from this method.
    /// </summary>
    private EInfoActionType GetInfoActionType(IMediaDatum datum)
    {
        if (datum == null)
            return EInfoActionType.None;

        if (datum.IsTrack())
            return EInfoActionType.Track;

        if (datum.IsAlbum())
            return EInfoActionType.Album;

        if (datum.IsPlaylist())
            return EInfoActionType.Playlist;

        if (datum.IsArtist())
            return EInfoActionType.Artist;

        if (datum.IsRadioShow())
            return EInfoActionType.Show;

        if (datum.IsRadioStation())
            return EInfoActionType.Radio;

        if (datum.IsEpisode())
            return EInfoActionType.Podcast;

        if (datum.IsMix())
            return EInfoActionType.Mix;

        return EInfoActionType.Container;
    }

    private IUiAction CreateInfoAction(EInfoActionType type, IMediaDatum item)
    {
        Action<IMultiNavigation> navAction = (multiNav) =>
        {
            // Captures the selected item and reads the current endpoint id when the user triggers
            // the action.
            var metaNav = NavigateMetadataInformation.ShowInformation(this.mediaEndpointId, item);
            multiNav.NavigateInto("Discovery", metaNav);
        };

        return this.DoCreateInfoAction(type, navAction, ENavBackMode.Back);
    }

    private IUiAction CreateInfoAction(EInfoActionType type, string source, IMediaPreset preset)
    {
        bool isNowPlaying = source == "preset.NowPlaying";

        Action<IMultiNavigation> navAction = (multiNav) =>
        {
            // Preset info is looked up by preset and source rather than by endpoint id.
            var metaNav = NavigateMetadataInformation.ShowInformation(preset, source);
            multiNav.NavigateInto("Discovery", metaNav);
        };

        // Now playing navigates to the root first, while queue and radio navigate back first, as
        // the enum comments explain.
        return this.DoCreateInfoAction(type, navAction, isNowPlaying ? ENavBackMode.Root : ENavBackMode.Back);
    }

    private enum ENavBackMode
    {
        Root,   // like now playing, which have already have a back before
        Back    // like queue/radio etc, in which we add a back before
    }

    private IUiAction DoCreateInfoAction(EInfoActionType type, Action<IMultiNavigation> navAction, ENavBackMode backMode)
    {
        var infoDet = this.GetInfoDetails(type);

        string caption = infoDet.caption;
        string actionType = type.ToActionType();

        Action request = null;
        // The final else is reached only if a value is added to ENavBackMode without a matching
        // factory call here.
        if (backMode == ENavBackMode.Root)
            request = this.actionFactory.CreateActionWithCustomNavigationThatNavsRootFirst(actionType, navAction);
        else if (backMode == ENavBackMode.Back)
            request = this.actionFactory.CreateActionWithCustomNavigationThatNavsBackFirst(actionType, navAction);
        else
            throw new InvalidOperationException();


        return new UiAction(caption, infoDet.icon, actionType, request);
    }

    private (string caption, string icon) GetInfoDetails(EInfoActionType action)
    {
        // Stays empty for any kind without a case, such as None, which trips the assertion below.
        string caption = String.Empty;

        switch (action)
        {
            case EInfoActionType.Track:
                caption = this.textProvider.Text("Action.Info.Track", "Track information");
                break;

            case EInfoActionType.Album:
                caption = this.textProvider.Text("Action.Info.Album", "Album information");
                break;

            case EInfoActionType.Playlist:
                caption = this.textProvider.Text("Action.Info.Playlist", "Playlist information");
                break;

            case EInfoActionType.Container:
                caption = this.textProvider.Text("Action.Info.Container", "Container information");
                break;

            case EInfoActionType.Radio:
                caption = this.textProvider.Text("Action.Info.Radio", "Radio station information");
                break;

            case EInfoActionType.Show:
                caption = this.textProvider.Text("Action.Info.Show", "Show information");
                break;

            case EInfoActionType.Episode:
                caption = this.textProvider.Text("Action.Info.Episode", "Episode information");
                break;

            case EInfoActionType.Podcast:
                caption = this.textProvider.Text("Action.Info.Podcast", "Podcast information");
                break;

            case EInfoActionType.Artist:
                caption = this.textProvider.Text("Action.Info.Artist", "Artist information");
                break;

            case EInfoActionType.Mix:
                caption = this.textProvider.Text("Action.Info.Mix", "Mix information");
                break;
        }

        Do.Assert(!String.IsNullOrEmpty(caption), "Unknown action type.");

        // Every info kind shares the same icon key; only the caption varies.
        return (caption, "Action.Explore");
    }

}
