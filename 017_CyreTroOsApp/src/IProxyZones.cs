/*
 * Zone proxy contract: watchable input zones, output zones and the mappings between them, with an
 * async call that submits a new set of mappings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    public interface IProxyZones : IProxy, IDisposable
    {
        IWatchable<IEnumerable<IZone>> Inputs { get; }
        IWatchable<IEnumerable<IZoneMapping>> Mappings { get; }
        IWatchable<IEnumerable<IZone>> Outputs { get; }

        Task SetMappings(IEnumerable<IZoneMapping> mappings);
    }
}
