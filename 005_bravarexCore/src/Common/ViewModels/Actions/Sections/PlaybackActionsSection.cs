/*
 * Builds the play actions (now, next, later and from here) for a selection of media datums or for
 * a single preset, and exposes them as a list the view binds to. For datums, PlayActionsFor gives
 * each item's capabilities, and these are intersected across the selection, so an action appears
 * only if every item allows it; Play Now has extra rules for items that support it alone. Presets
 * only ever get Play Now, run through PlayPresetSafe, which logs failures and shows an error
 * notification. The list is emptied silently and one change event follows each rebuild.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Common.Notifications;
using MvvmCross;
using MvvmCross.ViewModels;
using meldaTo;
using CyreTro.Os.App;
using Redux;
using bravarex.Core.Common.ViewModels.Actions.Model;
using bravarex.Core.Support.Extensions;

namespace bravarex.Core.Common.ViewModels.Actions.Sections
{
    internal class PlaybackActionsSection : MvxViewModel, IActionsSectionViewModel, IOwnedActionsSectionViewModel
    {
        /// <summary>
        /// Optional; without it tracks and episodes get no Play from here, and when set it is the
        /// context passed to PlayFromHere.
        /// </summary>
        private readonly IMediaDatum parentDatum;
        private readonly List<IUiAction> actions;
        private readonly UiActionFactory actionFactory;
        private readonly ILocalisedTextProvider textProvider;
        private readonly IPlaybackController playbackController;
        private readonly INotificationManager notificationManager;

        public PlaybackActionsSection(UiActionFactory actionFactory, ILocalisedTextProvider textProvider,
            IPlaybackController playbackController, INotificationManager notificationManager, IMediaDatum parentDatum)
        {
            this.textProvider = textProvider;
            this.actionFactory = actionFactory;
            this.playbackController = playbackController;
            this.notificationManager = notificationManager;
            this.parentDatum = parentDatum;
            actions = new List<IUiAction>(3);

            // Localised once at construction; the title does not change afterwards.
            Title = this.textProvider.Text("Actions.Section.Playing.Title", "Playing");
        }

        //****************************************************************
        // IActionSectionViewModel
        //****************************************************************
        public string Title { get; }
        public IReadOnlyList<IUiAction> Actions => actions;

        public void UpdateActionsFor(IEnumerable<IMediaDatum> datums)
        {
            this.ClearActions();
            // The first datum seeds the flags and each later datum can only turn them off, never
            // on; an empty selection leaves all four false and the list empty.
            var first = true;
            var canPlayNow = false;
            var canPlayNext = false;
            var canPlayLater = false;
            var canPlayFromHere = false;

            foreach (var datum in datums)
            {
                var hasPlayActions = this.PlayActionsFor(datum);
                if (first)
                {
                    canPlayNow = hasPlayActions.PlayNow;
                    canPlayNext = hasPlayActions.PlayNext;
                    canPlayLater = hasPlayActions.PlayLater;
                    canPlayFromHere = hasPlayActions.PlayFromHere;
                    first = false;
                    continue;
                }

                // Play Now is dropped when an item lacks it, or when any item (this one or an earlier
                // one) supports Play Now alone, such as a radio station or a Deezer mix. Mixing such
                // an item with others removes Play Now.
                if (!hasPlayActions.PlayNow || (!hasPlayActions.PlayNext && !hasPlayActions.PlayLater) || (!canPlayNext && !canPlayLater))
                {
                    // For example, a track followed by a radio station: the station has Play Now
                    // but neither Next nor Later, so canPlayNow, canPlayNext and canPlayLater all
                    // end false. With the station first, the flags it seeds have Next and Later
                    // false, so the track also turns Play Now off.
                    canPlayNow = false;
                }

                if (!hasPlayActions.PlayNext)
                {
                    canPlayNext = false;
                }

                if (!hasPlayActions.PlayLater)
                {
                    canPlayLater = false;
                }

                if (!hasPlayActions.PlayFromHere)
                {
                    // Play from here survives only when every datum is a track or episode and a
                    // parent is set.
                    canPlayFromHere = false;
                }
            }

            // The lambdas capture datums itself, so the sequence is enumerated again when an
            // action runs.
            this.UpdateActions(
                canPlayNow ? this.CreatePlayNowAction(datums) : null,
                canPlayNext ? this.CreatePlayNextAction(datums) : null,
                canPlayLater ? this.CreatePlayLaterAction(datums) : null,
                canPlayFromHere ? this.CreatePlayFromHereAction(datums) : null);
        }

        public void UpdateActionsFor(string source, IMediaPreset preset)
        {
            this.ClearActions();

            // Probably better as a delegate function type
            var canPlayNow = source != "preset.NowPlaying";

            // Presets offer only Play Now, and the now-playing source gets nothing: "preset.Radio"
            // gets Play Now, while "preset.NowPlaying" gets an empty list.
            this.UpdateActions(
                canPlayNow ? this.CreatePlayNowAction(preset) : null,
                null,
                null,
                null);
        }

        /// <summary>
        /// Play actions use no endpoint id, so the update is ignored.
        /// </summary>
        public void UpdateMediaEndpointId(string newEndpointId) { }

        //****************************************************************
        // Utils
        //****************************************************************
        private (bool PlayNow, bool PlayNext, bool PlayLater, bool PlayFromHere) PlayActionsFor(IMediaDatum datum)
        {
            // A null datum, one where Any() is false, one without insert support, or a radio
            // container gets no actions at all.
            if (datum == null || !datum.Any() || !datum.InsertAvailable() || datum.IsAirableRadioContainer())
            {
                return (false, false, false, false);
            }

            // Radio stations and items matching IsDeezerMix can only be played now, not queued.
            if (datum.IsRadioStation() || datum.IsDeezerMix())
            {
                return (true, false, false, false);
            }

            if (datum.IsTrack() || datum.IsEpisode())
            {
                // Play from here needs the parent as context, so without one tracks and episodes
                // get only Now, Next and Later.
                if (parentDatum == null)
                    return (true, true, true, false);
                return (true, true, true, true);
            }
            // Any other datum that passed the first check gets Now, Next and Later, but not Play
            // from here.
            return (true, true, true, false);
        }

        private void ClearActions()
        {
            // Passes eventOut as false so clearing does not notify; the rebuild that follows
            // raises the only event.
            this.UpdateActions(null, null, null, null, false);
        }

        /// <summary>
        /// Nulls are skipped, so the list order always follows the parameter order: now, next,
        /// later, from here.
        /// </summary>
        private void UpdateActions(IUiAction? playNowAction, IUiAction? playNextAction, IUiAction? playLaterAction, IUiAction? playFromHereAction, bool eventOut = true)
        {
            this.actions.Clear();

            if (playNowAction != null)
            {
                actions.Add(playNowAction);
            }
            if (playNextAction != null)
            {
                actions.Add(playNextAction);
            }
            if (playLaterAction != null)
            {
                actions.Add(playLaterAction);
            }
            if (playFromHereAction != null)
            {
                actions.Add(playFromHereAction);
            }

            // Only in some scenarios do we want to clear so that there is just one change event
            // This is to prevent flickering every time the actions are updated.
            if (eventOut) this.RaisePropertyChanged(() => this.Actions);
        }

        //****************************************************************
        // Generate Actions
        //****************************************************************
        private IUiAction CreatePlayNowAction(IEnumerable<IMediaDatum> datums)
        {
            return this.CreatePlayNowAction(() => playbackController.PlayNow(datums));
        }

        private IUiAction CreatePlayNowAction(IMediaPreset preset)
        {
            // Preset playback goes through PlayPresetSafe so a failure is caught and reported
            // instead of escaping the action.
            return this.CreatePlayNowAction(() => this.PlayPresetSafe(preset));
        }

        private IUiAction CreatePlayNowAction(System.Action thePlayNowAction)
        {
            var actionType = EPlayActionType.Now.ToActionType();
            // Each play action is wrapped by CreateActionThatNavigatesBack with its own action
            // type; the preset and datum variants share this builder.
            var theNavAction = actionFactory.CreateActionThatNavigatesBack(actionType, thePlayNowAction);
            return new UiAction(textProvider.Text("Action.Play.Now", "Play Now"), "action.play.now", actionType, theNavAction);
        }

        private IUiAction CreatePlayNextAction(IEnumerable<IMediaDatum> datums)
        {
            var actionType = EPlayActionType.Next.ToActionType();
            var theNavAction = actionFactory.CreateActionThatNavigatesBack(actionType, () => playbackController.PlayNext(datums));
            return new UiAction(textProvider.Text("Action.Play.Next", "Play Next"), "action.play.next", actionType, theNavAction); ;
        }

        private IUiAction CreatePlayLaterAction(IEnumerable<IMediaDatum> datums)
        {
            var actionType = EPlayActionType.Later.ToActionType();
            var theNavAction = actionFactory.CreateActionThatNavigatesBack(actionType, () => playbackController.PlayLater(datums));
            return new UiAction(textProvider.Text("Action.Play.Later", "Play Later"), "action.play.later", actionType, theNavAction);
        }

        private IUiAction CreatePlayFromHereAction(IEnumerable<IMediaDatum> datums)
        {
            var actionType = EPlayActionType.FromHere.ToActionType();
            // Only the first datum is the start point, and the parent is passed as a one-element
            // array.
            var theNavAction = actionFactory.CreateActionThatNavigatesBack(actionType, () => playbackController.PlayFromHere(datums.FirstOrDefault(), new[] { parentDatum}));
            return new UiAction(textProvider.Text("Action.Play.FromHere", "Play from here"), "action.play.from.here", actionType, theNavAction);
        }

        private void PlayPresetSafe(IMediaPreset preset)
        {
            // error starts true, so a null preset ends in the notification just as a thrown
            // exception does.
            var error = true;
            if (preset != null)
            {
                // The id is read before playing so the log line can name the preset; a missing
                // identifier is logged as "Unknown".
                var id = preset.CreateIdentifier()?.Id ?? "Unknown";
                try
                {
                    preset.Play();
                    error = false;
                }
                catch (System.Exception x)
                {
                    Mvx.IoCProvider.Resolve<ILog>()
                        .With("PlaybackActionsSection", "PlayPresetSafe")
                        .Write(string.Concat("Failed to play preset: ", id, "."), x);
                }
            }

            if (error)
            {
                // The notification is given a function that resolves the store from the container
                // when it is needed, instead of a held store.
                var notification = new NotificationBuilder(this,
                    this.textProvider.Text("PlaybackController.CollectingTracks.Error", "Failed to collect tracks"), () => Mvx.IoCProvider.Resolve<IStore<AppState>>(),
                    ENotificationPriority.Error, ENotificationOptions.None).Build();
                this.notificationManager.ShowNotification(notification);
            }
        }
    }
}
