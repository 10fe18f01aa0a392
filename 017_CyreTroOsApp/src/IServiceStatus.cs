/*
 * Pairs an unsigned update id with a collection of service states.
 */
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    public interface IServiceStatus
    {
        uint UpdateId { get; }
        IEnumerable<IServiceState> Services { get; }
    }
}
