/*
 * Defines the Redux actions for settings as immutable carriers: each constructor stores its
 * arguments, which are read back through get-only properties. SettingsReducer turns the Set*
 * actions, including SetVerboseImageLogging and SetPhysicalButtonsControlDSMVolume, into new
 * SettingsState values. SettingsMiddleware acts on SetSendAnalytics, SelectPreferredSubnet and
 * SelectCurrentSubnet before passing them on. The Select* subnet actions carry only a value and
 * are matched by the middleware alone, while the Set* subnet actions carry a value and a name and
 * are matched by the reducer alone.
 */
using System.Collections.Generic;

using Redux;


namespace bravarex.Core.Settings.Store
{
    internal class SetRootOnReselect : IAction
    {
        public SetRootOnReselect(bool newValue)
        {
            NewValue = newValue;
        }

        public bool NewValue { get; }
    }

    internal class SetSendCrashReports : IAction
    {
        public SetSendCrashReports(bool newValue)
        {
            NewValue = newValue;
        }

        public bool NewValue { get; }
    }

    internal class SetSendAnalytics : IAction
    {
        public SetSendAnalytics(bool newValue)
        {
            NewValue = newValue;
        }

        public bool NewValue { get; }
    }

    /// <summary>
    /// Keeps the given sequence as is; the reducer places this same reference in
    /// SettingsState.Subnets without enumerating or copying it.
    /// </summary>
    internal class SetSubnets : IAction
    {
        public SetSubnets(IEnumerable<SubnetState> subnets)
        {
            Subnets = subnets;
        }

        public IEnumerable<SubnetState> Subnets { get; }
    }

    /// <summary>
    /// The reducer wraps Value and Name in a new SubnetState, and that preferred subnet is then
    /// written to the settings store.
    /// </summary>
    internal class SetPreferredSubnet : IAction
    {
        public SetPreferredSubnet(uint value, string name)
        {
            Value = value;
            Name = name;
        }

        public uint Value { get; }
        public string Name { get; }
    }

    /// <summary>
    /// Same shape as SetPreferredSubnet, but the reducer keeps the result in state only and does
    /// not persist it.
    /// </summary>
    internal class SetCurrentSubnet : IAction
    {
        public SetCurrentSubnet(uint value, string name)
        {
            Value = value;
            Name = name;
        }

        public uint Value { get; }
        public string Name { get; }
    }

    /// <summary>
    /// Only the value travels; the middleware hands it to ISettingsManager.SetPreferred, and the
    /// reducer has no case for it.
    /// </summary>
    internal class SelectPreferredSubnet : IAction
    {
        public SelectPreferredSubnet(uint value)
        {
            Value = value;
        }

        public uint Value { get; }
    }

    /// <summary>
    /// Passed by the middleware to ISettingsManager.SetCurrent; the reducer ignores it.
    /// </summary>
    internal class SelectCurrentSubnet : IAction
    {
        public SelectCurrentSubnet(uint value)
        {
            Value = value;
        }

        public uint Value { get; }
    }

    /// <summary>
    /// Stored in SettingsState.CurrentIP without persistence; PrepareForStartup later resets it to
    /// uint.MaxValue.
    /// </summary>
    internal class SetCurrentIP : IAction
    {
        public SetCurrentIP(uint ipAddress)
        {
            IPAddress = ipAddress;
        }

        public uint IPAddress { get; }
    }

    internal class SetAutoLockPreference : IAction
    {
        public SetAutoLockPreference(EAutoLockPreference newPreference)
        {
            NewPreference = newPreference;
        }

        public EAutoLockPreference NewPreference { get; }
    }

    internal class SetUpnpLayoutPreference : IAction
    {
        public SetUpnpLayoutPreference(EAdaptiveLayoutPreference preference)
        {
            UpnpLayoutPreference = preference;
        }

        public EAdaptiveLayoutPreference UpnpLayoutPreference { get; }
    }

    internal class SetDefaultPlayModePreference : IAction
    {
        public SetDefaultPlayModePreference(EDefaultPlayModePreference newPreference)
        {
            NewPreference = newPreference;
        }

        public EDefaultPlayModePreference NewPreference { get; }
    }

    internal class SetAppAppearancePreference : IAction
    {
        public SetAppAppearancePreference(EAppAppearancePreference newPreference)
        {
            NewPreference = newPreference;
        }

        public EAppAppearancePreference NewPreference { get; }
    }

    /// <summary>
    /// Changes state only. The reducer's persistence step does not write this flag, and
    /// ApplicationSettings.ToState starts it as false.
    /// </summary>
    internal class SetVerboseImageLogging : IAction
    {
        public SetVerboseImageLogging(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; }
    }

    internal class SetPhysicalButtonsControlDSMVolume : IAction
    {
        public SetPhysicalButtonsControlDSMVolume(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; }
    }

    /// <summary>
    /// Public and without data; neither SettingsReducer nor SettingsMiddleware has a case for it.
    /// </summary>
    public class ClearImageCache : IAction
    {
        public ClearImageCache()
        {
        }
    }
}
