/*
 * Builds a settings menu entry that navigates to the device recovery page and keeps its badge
 * count equal to the number of devices needing recovery. The constructor subscribes to the store's
 * DeviceUpdates slice, each distinct slice triggers a recount, and the subscription is held until
 * Dispose releases it.
 */
using System;
using System.Reactive.Linq;

using MvvmCross;

using CyreTro.Os.App;

using Redux;
using Core.Common.Configuration.DeviceUpdates.Store;

using MvvmCross.Commands;

using bravarex.Core.Navigation;
using bravarex.Core.Settings;

namespace bravarex.Core;

internal class DeviceRecoverySettingsMenuItem : SettingsMenuItemBase
{
    private const string kLocalizationKey = "DeviceRecovery.PageTitle";
    private const string kLocalizationComment = "Device Recovery";
    private readonly IDisposable storeSubscription;

    public DeviceRecoverySettingsMenuItem(
        ILocalisedTextProvider textProvider,
        IStore<AppState> store,
        INavigationService navigationService) :
        base(textProvider.Text(kLocalizationKey, kLocalizationComment),
             ESettingsMenuItemType.Navigates,
             new MvxCommand(() =>
             {
                 navigationService.NavigateInto("More", "recover-devices");
             }))
    {
        this.storeSubscription = this.CreateAppUpdateWatcher(store);
        this.ShowWarningImage = true;
    }

    private IDisposable CreateAppUpdateWatcher(IStore<AppState> store)
    {
        // Select narrows each state to DeviceUpdates and DistinctUntilChanged drops values equal
        // to the previous one, so the count is redone only when that slice changes.
        return store.Select(state => state.DeviceUpdates).
                        DistinctUntilChanged().
                        Subscribe(updates =>
                                  {
                                      try
                                      {
                                          // Counts devices whose NeedsRecovery returns true: three
                                          // devices with one needing recovery set the badge to 1,
                                          // and an empty map sets 0.
                                          uint needsRecovery = 0;
                                          foreach (var dev in updates.Devices.Values)
                                          {
                                              if (dev.NeedsRecovery())
                                              {
                                                  needsRecovery += 1;
                                              }
                                          }

                                          this.BadgeCount = needsRecovery;
                                      }
                                      catch (Exception e)
                                      {
                                          // If counting throws, BadgeCount keeps its previous
                                          // value and only the exception message is logged.
                                          var log = Mvx.IoCProvider.Resolve<meldaTo.ILog>();
                                          log.With(nameof(DeviceRecoverySettingsMenuItem), "ctr()").Write($"Subscribe error {e.Message}");
                                      }

                                  });
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Ends the store subscription so later state changes no longer update this item.
            this.storeSubscription.Dispose();
        }

        base.Dispose(disposing);
    }
}
