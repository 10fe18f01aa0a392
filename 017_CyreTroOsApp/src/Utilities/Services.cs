using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>The permitted values for an enumerated integer setting.</summary>
    public interface IEnumValueMetadata
    {
        IEnumerable<int> Values { get; }
    }

    /// <summary>A service the app owns and disposes, known by its service id.</summary>
    public interface IDisposableService : IDisposable
    {
        string ServiceId { get; }
    }
}
