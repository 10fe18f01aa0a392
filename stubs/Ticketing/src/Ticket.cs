// Stand-in of the vendor's Linn.Ticketing library: a support ticket (a problem report or a request) with its logs.
using System;
using System.Collections.Generic;
using CyreTro.Xen;
using Linn.Ticketing.Interfaces;

namespace Linn.Ticketing
{
    public enum ETicketType
    {
        Report,
        Request
    }

    public class Ticket : ITicket
    {
        public Ticket(string aInstallId, string aForename, string aSurname, string aEmail, string aComment, string aProduct, Version aVersion,
            EReleaseQuality aQuality, ETicketType aType, Dictionary<string, string> aLogs,
            INetworkInfo aNetworkInfo, ISystemExtendedInfo aSystemInfo, IFrameworkRuntime aFrameworkRuntime)
        {
            InstallId = aInstallId;
            Forename = aForename;
            Surname = aSurname;
            Email = aEmail;
            Comment = aComment;
            Product = aProduct;
            Version = aVersion?.ToString();
            Quality = aQuality.ToString();
            Type = aType.ToString();
            Logs = aLogs;
        }

        // The fields below are the JSON body that TicketEndpoint posts.
        public string InstallId { get; }
        public string Forename { get; }
        public string Surname { get; }
        public string Email { get; }
        public string Comment { get; }
        public string Product { get; }
        public string Version { get; }
        public string Quality { get; }
        public string Type { get; }
        public Dictionary<string, string> Logs { get; }
    }
}
