/*
 * Redux action that carries the configured radio source name into the store's radio preset state.
 */
using Redux;

namespace bravarex.Core.Browse.RadioPresets.Store
{
    internal class RadioPresetsSetConfiguredSourceName : IAction
    {
        public RadioPresetsSetConfiguredSourceName(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
} // bravarex.Core.Browse.RadioPresets.Store
