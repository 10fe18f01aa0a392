/*
 * Exception type with no message or inner exception; only its type carries meaning.
 */
using System;

namespace CyreTro.Os.App
{
    public class PlaylistFullException : Exception
    {
        public PlaylistFullException()
            : base()
        {
        }
    }
}
