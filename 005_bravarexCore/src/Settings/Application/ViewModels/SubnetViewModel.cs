/*
 * Holds the shared subnet-picker logic. The store subscription rebuilds the Subnets list whenever
 * the settings slice changes. Each rebuild first lets the subclass cache its selection state and
 * then asks it which subnets are selected. Selecting a subnet hands it to the subclass's OnSelect
 * and then navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Store;
using bravarex.Core.Support.Extensions;

namespace bravarex.Core.Settings.Application.ViewModels
{
    public class Subnet
    {
        public Subnet(uint value, string name, bool selected)
        {
            Value = value;
            Selected = selected;
            Name = name;
            // Takes the text before the first '(' as the interface name. Example: "eth0 (LAN)"
            // gives "eth0". A name without '(' is only trimmed.
            NetworkInterface = name.Split('(')[0].Trim();
            SubnetAddress = Value.AsIPAddressString();
        }

        public uint Value { get; private set; }
        public string Name { get; private set; }
        public string NetworkInterface { get; private set; }
        public string SubnetAddress { get; private set; }
        public bool Selected { get; private set; }
    }

    public abstract class SubnetViewModel : MoreViewModelBase<DefaultViewModelParams>, ISubnetViewModel
    {
        private readonly IDisposable storeSubscription;
        private IReadOnlyList<Subnet> subnets;

        protected abstract void OnUpdateViewModel(SettingsState state);
        protected abstract void OnSelect(Subnet subnet);
        protected abstract bool IsSelected(SubnetState state);

        protected SubnetViewModel()
        {
            subnets = new List<Subnet>();

            storeSubscription = store
                .DistinctUntilChanged(state => new { state.Settings })
                .Subscribe(state =>
                {
                    try
                    {
                        UpdateViewModel(state.Settings);
                    }
                    catch (Exception e)
                    {
                        // Only the exception message is logged, and the subscription stays alive.
                        MvvmCross.Mvx.IoCProvider.Resolve<meldaTo.ILog>().With(nameof(SubnetViewModel), "ctr()")
                            .Write("Subscribe error", e.Message);
                    }
                });

            CommandSelect = new MvvmCross.Commands.MvxCommand<Subnet>(subnet =>
            {
                OnSelect(subnet);
                CommandNavigateBack.Execute();
            });
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                storeSubscription.Dispose();
            }

            base.Dispose(disposing);
        }
        public override void OnInitialized()
        {
        }
        public IReadOnlyList<Subnet> Subnets
        {
            get { return subnets; }
            private set { SetProperty(ref subnets, value); }
        }
        public MvvmCross.Commands.IMvxCommand<Subnet> CommandSelect { get; }
        protected void Dispatch(Redux.IAction action)
        {
            store.Dispatch(action);
        }

        /// <summary>
        /// Order matters: OnUpdateViewModel refreshes the subclass's cached state before IsSelected
        /// is evaluated for each subnet.
        /// </summary>
        protected virtual void UpdateViewModel(SettingsState settings)
        {
            OnUpdateViewModel(settings);
            // Builds a new list each time, so SetProperty always sees a new reference and
            // notifies.
            Subnets = settings.Subnets.Select(s => new Subnet(s.Value, s.Name, IsSelected(s))).ToList();
        }
    }
}
