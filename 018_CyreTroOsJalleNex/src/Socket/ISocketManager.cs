/*
 * Contract for a socket link: start, suspend, resume, send WebSocketMessage values and observe
 * received ones.
 */
namespace CyreTro.Os.JalleNex.Socket
{
    using System;
    using CyreTro.Os.App.WebSockets;

    public interface ISocketManager
    {
        void Suspend();
        void Resume();
        
        void Send( WebSocketMessage message );
        IObservable<WebSocketMessage> ReceivedMessages { get; }

        void Start();

    }
}
