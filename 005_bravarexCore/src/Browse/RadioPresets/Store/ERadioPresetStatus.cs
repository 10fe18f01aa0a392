/*
 * Availability status of radio presets in the store.
 */
using bravarex.Core.Settings.Application;
using System.Reactive.Subjects;

namespace bravarex.Core.Browse.RadioPresets.Store
{
    public enum ERadioPresetStatus
    {
        WaitingForRoom,
        Unavailable,
        Available,
        Error,
    }
}
