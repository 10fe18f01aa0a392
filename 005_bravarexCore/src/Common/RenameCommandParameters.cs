/*
 * Immutable value bundling a media datum with its old and new names, so a rename request travels
 * as one argument.
 */
using System;
using CyreTro.Os.App;

namespace bravarex.Core.Common
{
    public struct RenameCommandParameters
    {
        public readonly IMediaDatum Datum;
        public readonly String FromName;
        public readonly String ToName;

        /// <summary>
        /// Stores the arguments as given, with no null check or comparison of the two names.
        /// </summary>
        public RenameCommandParameters(IMediaDatum aDatum, String aFromName, String aToName)
        {
            Datum = aDatum;
            FromName = aFromName;
            ToName = aToName;
        }
    }
}
