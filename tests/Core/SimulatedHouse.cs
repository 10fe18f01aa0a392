/*
 * Builds the simulated house the app sees: a TopologyNetwork on a TestThread, the topology layers
 * Topology1 to Topology6, a StandardHouse over the top layer's rooms, and an injector whose
 * product watcher adds and removes devices on the network. The constructor returns only once a
 * room named Lounge has appeared. On and WaitFor run code on the house thread, where the house's
 * state is read. Dispose takes everything down in the reverse order of construction.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.Core
{
    /// <summary>Test helper: the simulated house (stubs/Devices) on a test thread, built as App builds it.</summary>
    internal sealed class SimulatedHouse : IDisposable
    {
        public readonly meldaTo.Log Log = new meldaTo.Log();
        public readonly TestThread Thread = new TestThread();
        public readonly StandardHouse House;
        private readonly TopologyNetwork iNetwork;
        private readonly InjectorAll iInjector;
        private readonly InjectorAllWatcherService iProducts;

        public SimulatedHouse()
        {
            iNetwork = new TopologyNetwork(Thread, 100, Log);
            var topology = new Topology6(new Topology5(new Topology4(new Topology3(new Topology2(new Topology1(iNetwork, Log), Log), Log), Log), Log), Log);
            House = new StandardHouse(iNetwork, topology.Rooms, Log);
            iInjector = new InjectorAll(Log, false);
            iProducts = new InjectorAllWatcherService("av.cyretro.org", "Product", 1, Log, iNetwork.Add, iNetwork.Remove);
            iInjector.AddWatcher(iProducts);
            WaitFor(() => House.Rooms.Values.Any(r => r.Name == "Lounge"));
        }

        /// <summary>
        /// Single throws unless exactly one room has this name.
        /// </summary>
        public IStandardRoom Room(string aName) => On(() => House.Rooms.Values.Single(r => r.Name == aName));

        public T On<T>(Func<T> aFunction)
        {
            T result = default;
            Thread.Execute(() => result = aFunction());
            return result;
        }

        /// <summary>
        /// Polls every 10 ms and fails the test once 5 seconds have passed.
        /// </summary>
        public void WaitFor(Func<bool> aCondition)
        {
            var clock = Stopwatch.StartNew();
            while (!On(aCondition))
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(5), "timed out");
                // Fully qualified because the Thread field hides System.Threading.Thread inside
                // this class.
                System.Threading.Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            iInjector.RemoveWatcher(iProducts);
            iInjector.Dispose();
            House.Dispose();
            iNetwork.Dispose();
            Thread.Dispose();
        }
    }
}
