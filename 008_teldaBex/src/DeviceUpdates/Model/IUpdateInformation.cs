/*
 * Details of an available update: new firmware version, release date and a sequence of ExaktUpdate
 * entries.
 */
using System;
using System.Collections.Generic;

namespace teldaBex.DeviceUpdates.Model
{
    public interface IUpdateInformation
    {
        string NewFirmwareVersion { get; }
        DateTime ReleaseDate { get; }

        IEnumerable<ExaktUpdate> ExaktUpdates { get; }
    }
}
