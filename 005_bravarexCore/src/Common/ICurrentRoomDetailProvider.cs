/*
 * Streams the current room's id and its name as separate observables.
 */
using System;

namespace bravarex.Core.Common
{
    public interface ICurrentRoomDetailProvider
    {
        IObservable<string> CurrentRoomId { get; }

        IObservable<string> CurrentRoomName { get; }
    }
}
