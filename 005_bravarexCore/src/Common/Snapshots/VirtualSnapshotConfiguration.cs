/*
 * Options for the snapshot watchers: no error callback by default, a size limit of uint.MaxValue,
 * and change detection and reset-threshold checks switched on.
 */
using System;

namespace bravarex.Core.Common.Snapshots
{
    internal class VirtualSnapshotConfiguration
    {
        public Action<Exception> ErrorCallback { get; set; }
        public uint MaxSnapshotSize { get; set; } = uint.MaxValue;
        public bool UseChangeDetection { get; set; } = true;
        public bool UseResetThresholdChecking { get; set; } = true;
    }
}
