using System.Linq;
using System.Reactive.Linq;
using bravarex.Core.Settings.Store;
using MvvmCross;
using meldaTo;
using CyreTro.Os.App;using Redux;
namespace bravarex.Core;

/// <summary>
/// Mirrors the subnet list into the store and keeps one subnet selected, preferring the stored
/// preference.
/// </summary>
public class SettingsManager : ISettingsManager, IDisposable
{
    private IStore<AppState>? store;
    private IDisposable? storeSubscription;
    private IEnumerable<ISubnet> subnets;
    private SubnetState preferred;

    /// <summary>
    /// Constructs a new SettingsManager.
    /// </summary>
    public SettingsManager()
    {
        this.subnets = new List<ISubnet>();
    }

    /// <summary>
    /// Dispose - IDisposable.
    /// </summary>
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in the virtual method.
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.storeSubscription?.Dispose();
        }
    }

    /// <summary>
    /// Records the list of subnets.
    /// Passes this information to bravarex.Core.Settings to populate the subnets component of the store.
    /// ISettingsManager Implementation.
    /// </summary>
    /// <param name="subnets">The subnets to set.</param>
    public void SetSubnets(IEnumerable<ISubnet> subnets)
    {
        // Kept as given and re-enumerated lazily by SetPreferred and SetCurrent, so those calls
        // see the subnets' current Selected flags.
        this.subnets = subnets;

        // Set all subnets as they are available.
        var storeSubnets = subnets.Select(s => new SubnetState(s.AsUint, s.Name)).ToList();
        this.Dispatch(new SetSubnets(storeSubnets));

        // Calculate the current subnet.
        if (subnets.Any())
        {
            var selectedSubnets = subnets.Where(s => s.Selected);
            // SingleOrDefault throws InvalidOperationException if more than one subnet reports
            // Selected.
            var currentSubnet = selectedSubnets.SingleOrDefault();
            // With nothing selected, SetCurrentSubnet(0, "") is dispatched first, and a selection
            // is then requested below.
            var currentSubnetId = currentSubnet?.AsUint ?? 0;
            var currentSubnetName = selectedSubnets.SingleOrDefault()?.Name ?? string.Empty;
            this.Dispatch(new SetCurrentSubnet(currentSubnetId, currentSubnetName));

            // A preferred Value of 0 counts as no preference. If the preferred subnet cannot be
            // selected, the first subnet is tried instead.
            if (!selectedSubnets.Any())
            {
                // Set a selection.
                if (this.preferred.Value != 0)
                {
                    this.SetCurrentWithFallback(this.preferred.Value, this.subnets!.First().AsUint);
                }
                else
                {
                    this.SetCurrent(this.subnets!.First().AsUint);
                }
            }
            else
            {
                // A selection other than the preferred one is moved to the preferred subnet;
                // SetCurrent returns false and changes nothing if that subnet is not in the list.
                if (currentSubnet != null && currentSubnet.AsUint != this.preferred.Value)
                {
                    this.SetCurrent(this.preferred.Value);
                }

                // Else - it's fine.
            }
        }
        else
        {
            // An empty list clears the current subnet to 0 and an empty name.
            this.Dispatch(new SetCurrentSubnet(0, string.Empty));
        }
    }

    public void Subscribe(IStore<AppState> store)
    {
        this.store = store;

        // When the preferred subnet changes, we want to set it as required.
        this.storeSubscription = this.store!.DistinctUntilChanged(state => new
        {
            Preferred = state.Settings.PreferredSubnet,
        }).Subscribe(state =>
        {
            try
            {
                // Updated only when PreferredSubnet changes, so SetSubnets acts on the last
                // preference seen.
                this.preferred = state.Settings.PreferredSubnet;
            }
            catch (Exception ex)
            {
                Mvx.IoCProvider!.Resolve<ILog>()
                    .With(nameof(SettingsManager), nameof(this.Subscribe))
                    .Write("Subscribe error", ex);
            }
        });
    }

    /// <summary>
    /// Persists the subnet preference.
    /// </summary>
    /// <param name="subnet">The subnet to prefer.</param>
    public void SetPreferred(uint subnet)
    {
        // Set preferred subnet...
        var firstMatch = this.subnets.Where(s => s.AsUint == subnet);
        // Single throws if more than one subnet shares the same AsUint.
        if (firstMatch.Any())
        {
            var subnetInfo = firstMatch.Single();
            this.Dispatch(new SetPreferredSubnet(subnetInfo.AsUint, subnetInfo.Name));

            if (!subnetInfo.Selected)
            {
                subnetInfo.Select();
            }
        }
    }

    /// <summary>
    /// Selects the specified subnet.
    /// </summary>
    /// <param name="subnet">The subnet to set current.</param>
    // Returns false if the subnet was not found or is already selected.
    public bool SetCurrent(uint subnet)
    {
        // Set selected subnet...
        IEnumerable<ISubnet> matches = this.subnets.Where(s => s.AsUint == subnet && !s.Selected);
        // Already-selected subnets are excluded, so false means either not found or already
        // current.
        if (matches.Any())
        {
            matches.Single().Select();
            return true;
        }
        return false;
    }

    public void SetCurrentWithFallback(uint subnet, uint fallbackSubnet)
    {
        if (!this.SetCurrent(subnet))
        {
            // The fallback's result is ignored; if it is also missing or already selected, nothing
            // changes.
            this.SetCurrent(fallbackSubnet);
        }
    }

    public void SetIPAddress(uint ipAddress)
    {
        this.Dispatch(new SetCurrentIP(ipAddress));
    }

    private void Dispatch(IAction action)
    {
        // Subscribe must be called first; until then store is null and every dispatch throws
        // NullReferenceException.
        this.store!.Dispatch(action);
    }
}
