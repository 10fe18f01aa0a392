/*
 * An exception type that adds no members to Exception.
 */
using System;

namespace CyreTro.MediaEndpoint.Support
{
    public class SnapshotModifiedException : Exception
    {
        public SnapshotModifiedException()
        {
        }
    }
}
