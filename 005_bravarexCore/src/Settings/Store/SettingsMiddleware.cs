/*
 * Redux middleware that runs side effects for three settings actions and then passes every action,
 * matched or not, to the next dispatcher. Analytics toggles go to a tracking manager resolved from
 * the MvvmCross container, and subnet selections go to the injected ISettingsManager. The reducer
 * therefore sees each of these actions only after its side effect has run.
 */
using System;

using MvvmCross;
using Redux;

using bravarex.Core.Support.Analytics;

namespace bravarex.Core.Settings.Store
{
    internal class SettingsMiddleware
    {
        private readonly ISettingsManager settingsManager;

        public SettingsMiddleware(ISettingsManager settingsManager)
        {
            this.settingsManager = settingsManager;
        }

        public Func<Dispatcher, Dispatcher> Dispatch(IStore<AppState> store)
        {
            return next => new Dispatcher(action =>
            {
                switch (action)
                {
                    case SetSendAnalytics a:
                        SetSendAnalytics(a);
                        break;
                    case SelectPreferredSubnet a:
                        SelectPreferredSubnet(a);
                        break;
                    case SelectCurrentSubnet a:
                        SelectCurrentSubnet(a);
                        break;
                }
                // Returns next's result unchanged, so this stage never drops or replaces an
                // action.
                return next(action);
            });
        }

        private void SetSendAnalytics(SetSendAnalytics action)
        {
            // Looked up in the container on every dispatch of this action rather than held in a
            // field.
            Mvx.IoCProvider.Resolve<ITrackingManager>().SetTrackingEnabled(action.NewValue);
        }

        private void SelectPreferredSubnet(SelectPreferredSubnet action)
        {
            settingsManager.SetPreferred(action.Value);
        }

        private void SelectCurrentSubnet(SelectCurrentSubnet action)
        {
            settingsManager.SetCurrent(action.Value);
        }
    }
}
