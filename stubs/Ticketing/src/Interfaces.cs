// Stand-in of the vendor's Linn.Ticketing library: the interfaces 005 calls.
using System;

namespace Linn.Ticketing.Interfaces
{
    public interface ITicket
    {
    }

    public interface ITicketSubmission
    {
        bool Succeeded { get; }
        string TicketId { get; }
        string Message { get; }
    }

    public interface ITicketEndpoint
    {
        void Submit(ITicket aTicket, Action<ITicketSubmission> aCallback);
    }
}
