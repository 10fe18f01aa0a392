/*
 * Holds one immutable report of an available firmware release: the new version string, its release
 * date and the ExaktUpdate entries it lists. A shared placeholder instance built from empty values
 * is also provided.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace teldaBex.DeviceUpdates.Model
{
    internal class UpdateInformation : IUpdateInformation
    {
        /// <summary>
        /// This single shared instance has an empty version, a DateTime.MinValue date and an empty
        /// sequence of entries.
        /// </summary>
        private static readonly UpdateInformation placeholderInformationInst
            = new UpdateInformation("", DateTime.MinValue, Enumerable.Empty<ExaktUpdate>());

        public UpdateInformation(string newFirmwareVerison, DateTime releaseDate, IEnumerable<ExaktUpdate> exaktUpdates)
        {
            NewFirmwareVersion = newFirmwareVerison;
            ReleaseDate = releaseDate;
            ExaktUpdates = exaktUpdates;
        }

        public string NewFirmwareVersion { get; }
        public DateTime ReleaseDate { get; }
        public IEnumerable<ExaktUpdate> ExaktUpdates { get; }

        public static UpdateInformation PlaceholderInformation { get { return placeholderInformationInst; } }
    }
}
