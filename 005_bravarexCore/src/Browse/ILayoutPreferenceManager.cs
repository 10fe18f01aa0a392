/*
 * Stores layout modes per id and publishes preference changes.
 */
using System;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Settings;

namespace bravarex.Core.Browse
{
    public interface ILayoutPreferenceManager
    {
        /// <summary>
        /// Emits the id whose preference changed; the app-wide adaptive preference is a separate
        /// stream.
        /// </summary>
        IObservable<string> OnPreferenceChanged { get; }

        IObservable<EAdaptiveLayoutPreference> AppLayoutPreference { get; }

        /// <summary>
        /// Returns a nullable mode, so callers must handle the case where no mode is given for the
        /// id.
        /// </summary>
        ELayoutMode? GetLayoutModeFor(string id);

        void SetLayoutModeFor(string id, ELayoutMode layoutMode);
    }
}
