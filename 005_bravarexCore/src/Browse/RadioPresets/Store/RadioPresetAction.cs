/*
 * Redux actions for the radio presets slice and the reducer that applies them. Every action the
 * reducer handles produces a freshly built RadioPresetsState. That new state copies the untouched
 * fields from the previous one. Unknown actions hand back the same instance. Configure and
 * unconfigure carry no data. The other actions carry a new status, preset list, source name or
 * provider name.
 */
using CyreTro.Os.App;
using Redux;
using System.Collections.Generic;

using Core.Common.Redux;

namespace bravarex.Core.Browse.RadioPresets.Store
{
    // Actions -------------------------------------------
    class RadioPresetsConfigure : Redux.IAction
    {
    }

    class RadioPresetsUnconfigure : Redux.IAction
    {
    }

    class RadioPresetsSetPresetList : Redux.IAction
    {
        public RadioPresetsSetPresetList(ERadioPresetStatus newStatus, IEnumerable<IMediaPreset> presetList)
        {
            NewStatus = newStatus;
            PresetList = presetList;
        }

        public ERadioPresetStatus NewStatus { get; }
        public IEnumerable<IMediaPreset> PresetList { get; }
    }

    class RadioPresetsOnRoomStateChanged : Redux.IAction
    {
        public RadioPresetsOnRoomStateChanged(ERadioPresetStatus newStatus)
        {
            NewStatus = newStatus;
        }

        public ERadioPresetStatus NewStatus { get; }
    }

    class RadioPresetsSetProviderName : Redux.IAction
    {
        public RadioPresetsSetProviderName(string name)
        {
            ProviderName = name;
        }

        public string ProviderName { get; }
    }


    // Reducer -------------------------------------------
    class RadioPresetReducer
    {

        /// <summary>
        /// Dispatches on the action's runtime type with pattern matching. Each handled case builds
        /// a new object even when no value changed. A reference-based DistinctUntilChanged
        /// downstream therefore still lets it through.
        /// </summary>
        public RadioPresetsState Reduce(RadioPresetsState previousState, Redux.IAction action)
        {
            switch (action)
            {
                case PrepareForStartup a: return PrepareForStartup(previousState, a);
                case RadioPresetsConfigure _: return SetConfigured(previousState, isConfigured: true);
                case RadioPresetsUnconfigure _: return SetConfigured(previousState, isConfigured: false);
                case RadioPresetsSetConfiguredSourceName a: return SetSourceName(previousState, a);
                case RadioPresetsSetPresetList a: return SetStatusAndPresetList(previousState, a.NewStatus, a.PresetList, resetName: false);
                // A room change empties the preset list and, through resetName, sets the
                // configured source name to null. A preset-list update keeps the current name.
                case RadioPresetsOnRoomStateChanged a: return SetStatusAndPresetList(previousState, a.NewStatus, new List<IMediaPreset>(0), resetName: true);
                case RadioPresetsSetProviderName a: return SetProviderName(previousState, a);

                default:
                    // Returning the same instance for unrelated actions lets subscribers that
                    // compare by reference skip them.
                    return previousState;
            }
        }

        private static RadioPresetsState PrepareForStartup (RadioPresetsState state, PrepareForStartup action)
        {
            // Uses the three-argument constructor. It keeps the configured flag, source name and
            // provider name, but resets the status to WaitingForRoom and empties the preset list.
            return new RadioPresetsState(state.Configured, state.ConfiguredSourceName, state.PresetProviderName);
        }

        private static RadioPresetsState SetConfigured (RadioPresetsState state, bool isConfigured)
        {
            return new RadioPresetsState(isConfigured, state.ConfiguredSourceName, state.PresetProviderName, state.CurrentStatus, state.PresetList);
        }

        private static RadioPresetsState SetSourceName(RadioPresetsState state, RadioPresetsSetConfiguredSourceName action)
        {
            return new RadioPresetsState(state.Configured, action.Name, state.PresetProviderName, state.CurrentStatus, state.PresetList);
        }

        private static RadioPresetsState SetStatusAndPresetList(RadioPresetsState state, ERadioPresetStatus newStatus, IEnumerable<IMediaPreset> newPresets, bool resetName)
        {
            return new RadioPresetsState(state.Configured, resetName ? null : state.ConfiguredSourceName, state.PresetProviderName, newStatus, newPresets);
        }

        private static RadioPresetsState SetProviderName(RadioPresetsState state, RadioPresetsSetProviderName action)
        {
            return new RadioPresetsState(state.Configured, state.ConfiguredSourceName, action.ProviderName, state.CurrentStatus, state.PresetList);
        }
    }
}
