/*
 * Picks a controller class by exact, case-sensitive match on the source's type string. Playlist,
 * Radio and Disc get subclasses with a preset snapshot; any other type, such as Spotify, gets the
 * base controller, whose Snapshot throws NotSupportedException.
 */
using System;

namespace CyreTro.Os.App
{
    internal static class SourceControllerFactory
    {
        public static ISourceController Create(IWatchableThread aThread,
                                               ITopologySource aSource, IWatchableSourceState aSourceState, IWatchableTransportState aTransportState,
                                               ITransportController aTransportController, meldaTo.ILog aLog)
        {
            if (aSource.Type == "Playlist")
            {
                return new SourceControllerPlaylist(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog);
            }
            if (aSource.Type == "Radio")
            {
                return new SourceControllerRadio(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog);
            }
            if (aSource.Type == "Disc")
            {
                return new SourceControllerDisc(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog);
            }
            // Fallback for every unmatched type, including a null Type.
            return new SourceController(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog);
        }
    }
}
