/*
 * Immutable snapshot of the radio presets slice. All properties are get-only and set once in a
 * constructor, so the reducer builds a new instance for every change. The class does not override
 * equality, so two states compare equal only when they are the same object.
 */
using CyreTro.Os.App;

using Newtonsoft.Json;
using System.Collections.Generic;

namespace bravarex.Core.Browse.RadioPresets.Store
{
    public class RadioPresetsState
    {
        /// <summary>
        /// Starting state: status WaitingForRoom and an empty, non-null preset list.
        /// </summary>
        public RadioPresetsState(bool isConfigured = false, string configuredSourceName = null, string presetProviderName = null)
        {
            Configured = isConfigured;
            ConfiguredSourceName = configuredSourceName;
            PresetProviderName = presetProviderName;
            CurrentStatus = ERadioPresetStatus.WaitingForRoom;
            PresetList = new List<IMediaPreset>(0);
        }

        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserialising and matches its parameters to
        /// the stored properties by name. Each parameter name therefore has to stay aligned with
        /// its property.
        /// </summary>
        [JsonConstructor]
        public RadioPresetsState(bool configured, string configuredSourceName, string presetProviderName, ERadioPresetStatus currentStatus, IEnumerable<IMediaPreset> presetList)
        {
            Configured = configured;
            ConfiguredSourceName = configuredSourceName;
            CurrentStatus = currentStatus;
            PresetList = presetList;
            PresetProviderName = presetProviderName;
        }

        // Getters -------------------------------------------
        public bool Configured { get; }
        public string ConfiguredSourceName { get; }
        public ERadioPresetStatus CurrentStatus { get; }
        public IEnumerable<IMediaPreset> PresetList { get; }
        public string PresetProviderName { get; }
    }
}
