/*
 * Metadata that exposes a sequence of string values.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    public interface IStringEnumValueMetadata
    {
        IEnumerable<String> Values { get; }
    }
}
