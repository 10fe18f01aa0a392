/*
 * Redux parts for the play queue: action classes, a middleware that carries out queue commands on
 * IQueueManager, a reducer for the queue's UI state, and that state. The middleware consumes the
 * command actions (set shuffle or repeat, play, delete, move) and returns them without calling
 * next, so later middleware and the reducer never see them. QueueAvailable, QueueSetEditMode,
 * QueueShuffle and QueueRepeat pass through to the reducer, which builds a new QueueState. Every
 * reduced action also goes through the queue's navigation reducer component, except startup and
 * app update, which supply the navigation state directly.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Navigation.Store;
using Core.Common.Redux;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Queue.Store
{
    /// <summary>
    /// Reducer-only action that sets whether the queue is available.
    /// </summary>
    internal class QueueAvailable : IAction
    {
        public QueueAvailable(bool available)
        {
            this.Available = available;
        }

        public bool Available { get; private set; }
    }

    internal class QueueSetEditMode : IAction
    {
        public QueueSetEditMode(bool editMode)
        {
            this.EditMode = editMode;
        }

        public bool EditMode { get; private set; }
    }

    /// <summary>
    /// Command for the middleware: it forwards the flag to IQueueManager.SetShuffle and does not
    /// change QueueState itself.
    /// </summary>
    internal class QueueSetShuffle : IAction
    {
        public QueueSetShuffle(bool shuffle)
        {
            this.Shuffle = shuffle;
        }

        public bool Shuffle { get; private set; }
    }

    internal class QueueSetRepeat : IAction
    {
        public QueueSetRepeat(bool repeat)
        {
            this.Repeat = repeat;
        }

        public bool Repeat { get; private set; }
    }

    internal class QueuePlayPreset : IAction
    {
        public QueuePlayPreset(IMediaPreset preset)
        {
            this.Preset = preset;
        }

        public IMediaPreset Preset { get; private set; }
    }

    internal class QueueDeletePreset : IAction
    {
        public QueueDeletePreset(IMediaPreset preset)
        {
            this.Preset = preset;
        }

        public IMediaPreset Preset { get; private set; }
    }

    internal class QueueDeletePresets : IAction
    {
        public QueueDeletePresets(IEnumerable<IMediaPreset> presets)
        {
            this.Presets = presets;
        }

        public IEnumerable<IMediaPreset> Presets { get; private set; }
    }

    /// <summary>
    /// Command with no data that clears the whole queue through the manager.
    /// </summary>
    internal class QueueDeleteAll : IAction { }

    /// <summary>
    /// AfterPreset and Preset are passed unchanged, in that order, to IQueueManager.Move.
    /// </summary>
    internal class QueueMovePreset : IAction
    {
        public QueueMovePreset(IMediaPreset afterPreset, IMediaPreset preset)
        {
            this.AfterPreset = afterPreset;
            this.Preset = preset;
        }

        public IMediaPreset AfterPreset { get; private set; }

        public IMediaPreset Preset { get; private set; }
    }

    internal class QueueMovePresets : IAction
    {
        public QueueMovePresets(IMediaPreset afterPreset, IEnumerable<IMediaPreset> presets)
        {
            this.AfterPreset = afterPreset;
            this.Presets = presets;
        }

        public IMediaPreset AfterPreset { get; private set; }

        public IEnumerable<IMediaPreset> Presets { get; private set; }
    }

    /// <summary>
    /// Reducer-only action that writes Shuffle into QueueState, unlike QueueSetShuffle, which goes
    /// to the manager.
    /// </summary>
    internal class QueueShuffle : IAction
    {
        public QueueShuffle(bool shuffle)
        {
            this.Shuffle = shuffle;
        }

        public bool Shuffle { get; private set; }
    }

    internal class QueueRepeat : IAction
    {
        public QueueRepeat(bool repeat)
        {
            this.Repeat = repeat;
        }

        public bool Repeat { get; private set; }
    }

    internal class QueueMiddleware
    {
        private readonly IQueueManager manager;

        public QueueMiddleware(IQueueManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Standard curried Redux middleware: it is given the next dispatcher and returns a
        /// dispatcher that handles queue commands.
        /// </summary>
        public Func<Dispatcher, Dispatcher> Dispatch(IStore<AppState> store)
        {
            return next =>
            {
                return action =>
                {
                    switch (action)
                    {
                        // Each handled case returns the action without calling next, which ends
                        // the dispatch here.
                        case QueueSetShuffle setShuffle:
                            this.SetShuffle(setShuffle);
                            return action;
                        case QueueSetRepeat setRepeat:
                            this.SetRepeat(setRepeat);
                            return action;
                        case QueuePlayPreset playPreset:
                            this.PlayPreset(playPreset);
                            return action;
                        case QueueDeletePreset deletePreset:
                            this.DeletePreset(deletePreset);
                            return action;
                        case QueueDeletePresets deletePresets:
                            this.DeletePresets(deletePresets);
                            return action;
                        case QueueDeleteAll deleteAll:
                            this.DeleteAll(deleteAll);
                            return action;
                        case QueueMovePreset movePreset:
                            this.MovePreset(movePreset);
                            return action;
                        case QueueMovePresets movePresets:
                            this.MovePresets(movePresets);
                            return action;
                        default:
                            // Pass the action to the next middleware
                            return next(action);
                    }
                };
            };
        }

        public void SetShuffle(QueueSetShuffle action)
        {
            manager.SetShuffle(action.Shuffle);
        }

        public void SetRepeat(QueueSetRepeat action)
        {
            manager.SetRepeat(action.Repeat);
        }

        public void PlayPreset(QueuePlayPreset action)
        {
            manager.Play(action.Preset);
        }

        public void DeletePreset(QueueDeletePreset action)
        {
            manager.Delete(action.Preset);
        }

        /// <summary>
        /// The whole sequence goes to the manager in a single Delete call, not one call per preset.
        /// </summary>
        public void DeletePresets(QueueDeletePresets action)
        {
            manager.Delete(action.Presets);
        }

        public void DeleteAll(QueueDeleteAll action)
        {
            manager.DeleteAll();
        }

        public void MovePreset(QueueMovePreset action)
        {
            manager.Move(action.AfterPreset, action.Preset);
        }

        public void MovePresets(QueueMovePresets action)
        {
            manager.Move(action.AfterPreset, action.Presets);
        }
    }

    /// <summary>
    /// Keeps QueueState up to date, and always runs the navigation component alongside the queue's
    /// own fields.
    /// </summary>
    internal class QueueReducer
    {
        private readonly INavigationReducerComponent navigationReducer; 

        public QueueReducer(meldaTo.ILog log)
        {
            // Navigation for the queue is tracked by a shared component created under the "Queue"
            // key.
            navigationReducer = new NavigationReducerComponent(log, "Queue", true);
        }

        /// <summary>
        /// First picks the queue-specific change, then rebuilds the state with a navigation state.
        /// Example: state (Available true, EditMode false, Shuffle false) with QueueShuffle(true)
        /// gives Shuffle true, and no override is set, so navigationReducer.Reduce supplies the
        /// navigation state. Unmatched actions keep the fields but still pass through navigation.
        /// </summary>
        public QueueState Reduce(QueueState state, IAction action)
        {
            var newState = state;
            ComponentNavigationState? overridenNavigationState = null;

            switch (action)
            {
                case PrepareForStartup prepareForStartupAction:
                    newState = this.PrepareForStartup(state, prepareForStartupAction);
                    // Startup takes its navigation from the component's PrepareForStartup,
                    // bypassing the normal Reduce.
                    overridenNavigationState = navigationReducer.PrepareForStartup(newState.NavigationState, prepareForStartupAction);
                    break;
                case AppUpdated _:
                    newState = this.AppUpdated(state);
                    // An app update forces navigation back to Empty instead of reducing it.
                    overridenNavigationState = ComponentNavigationState.Empty;
                    break;
                case QueueAvailable queueAvailable:
                    newState = this.QueueAvailable(state, queueAvailable);
                    break;
                case QueueSetEditMode queueSetEditMode:
                    newState = this.QueueSetEditMode(state, queueSetEditMode);
                    break;
                case QueueShuffle queueShuffle:
                    newState = this.QueueShuffle(state, queueShuffle);
                    break;
                case QueueRepeat queueRepeat:
                    newState = this.QueueRepeat(state, queueRepeat);
                    break;
                default:
                    break;
            }

            // Create a new state with the navigation state updated
            newState = new QueueState(newState.Available, newState.EditMode, newState.Shuffle, newState.Repeat, overridenNavigationState ?? this.navigationReducer.Reduce(newState.NavigationState, action));
            return newState;
        }

        private QueueState PrepareForStartup(QueueState state, PrepareForStartup action)
        {
            // Startup clears Available and EditMode but keeps the user's Shuffle and Repeat
            // settings.
            return new QueueState(false, false, state.Shuffle, state.Repeat, state.NavigationState);
        }

        private QueueState AppUpdated(QueueState state)
        {
            // Leaves edit mode and discards navigation; availability, shuffle and repeat survive.
            return new QueueState(state.Available, false, state.Shuffle, state.Repeat, ComponentNavigationState.Empty);
        }

        private QueueState QueueAvailable(QueueState state, QueueAvailable action)
        {
            return new QueueState(action.Available, state.EditMode, state.Shuffle, state.Repeat, state.NavigationState);
        }

        private QueueState QueueSetEditMode(QueueState state, QueueSetEditMode action)
        {
            return new QueueState(state.Available, action.EditMode, state.Shuffle, state.Repeat, state.NavigationState);
        }

        private QueueState QueueShuffle(QueueState state, QueueShuffle action)
        {
            return new QueueState(state.Available, state.EditMode, action.Shuffle, state.Repeat, state.NavigationState);
        }

        private QueueState QueueRepeat(QueueState state, QueueRepeat action)
        {
            return new QueueState(state.Available, state.EditMode, state.Shuffle, action.Repeat, state.NavigationState);
        }
    }

    public class QueueState
    {
        /// <summary>
        /// Default state: every flag false and navigation Empty.
        /// </summary>
        public QueueState()
        {
            this.NavigationState = ComponentNavigationState.Empty;
        }

        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserializing, matching the parameters to
        /// JSON properties by name.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public QueueState(
            bool available,
            bool editMode,
            bool shuffle,
            bool repeat,
            ComponentNavigationState navigationState)
        {
            this.Available = available;
            this.EditMode = editMode;
            this.Shuffle = shuffle;
            this.Repeat = repeat;
            this.NavigationState = navigationState;
        }

        public bool Available { get; private set; }

        public bool EditMode { get; private set; }

        public bool Shuffle { get; private set; }

        public bool Repeat { get; private set; }

        public ComponentNavigationState NavigationState { get; private set; }
    }
}
