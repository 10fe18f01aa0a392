/*
 * Sends a problem report through TorneLioMiddleware on a store built the way the app builds it,
 * and checks the ticket that a local TicketServer receives. TicketEndpoint.Handler is static, so
 * it is redirected to the server for this test and restored in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using bravarex.Core.Settings.TorneLio.Store;
using CyreTro.Xen;
using Linn.Ticketing;
using Servers;
using Xunit;

namespace Tests.Core
{
    /// <summary>A problem report sent from the contact-support page reaches the ticket service, as App's TorneLio middleware sends it.</summary>
    [Collection("App")]
    public class ContactSupportTests
    {
        [Fact]
        public void ReportReachesTheTicketServiceWithTheUsersText()
        {
            var handler = TicketEndpoint.Handler;
            using (var server = new TicketServer())
            using (var files = new AppFiles())
            using (var settings = files.OpenSettings())
            {
                TicketEndpoint.Handler = new LoopbackRedirectHandler(server);
                try
                {
                    var endpoint = new TicketEndpoint(null, "http://www-sys.vendor.example/api/ticket-requests");
                    // Factory the middleware calls to build a ticket from the type, names, email
                    // and comment; it adds the install id and the settings JSON under the key
                    // "settings".
                    Func<ETicketType, string, string, string, string, Ticket> newTicket = (type, forename, surname, email, comment) =>
                        new Ticket(settings.Application.InstallId, forename, surname, email, comment, "bravarex", new Version(1, 0, 0), EReleaseQuality.Development,
                            type, new Dictionary<string, string> { { "settings", settings.ToJson } }, null, null, null);
                    var store = AppFiles.Store(settings, new TorneLioMiddleware(newTicket, endpoint).Dispatch);

                    // The forename and comment are sent with leading and trailing spaces, so the
                    // assert below checks that they arrive trimmed.
                    store.Dispatch(new TorneLioSend(ETicketType.Report, " Ann ", "Lee", "ann@example.com", " The Lounge stops after each track. "));

                    var clock = Stopwatch.StartNew();
                    // The test waits until the stored TorneLio comment is back to empty and the
                    // server holds a ticket, polling every 10 ms and failing after 5 seconds.
                    while (store.GetState().Settings.TorneLio.Comment != string.Empty || server.Tickets.Count == 0)
                    {
                        Assert.True(clock.Elapsed < TimeSpan.FromSeconds(5), "timed out");
                        Thread.Sleep(10);
                    }
                    var ticket = server.Tickets[0];
                    // The surname is not compared, and the ticket type comes through as the enum
                    // name Report.
                    Assert.Equal(("Report", "Ann", "ann@example.com", "The Lounge stops after each track."),
                        ((string)ticket["type"], (string)ticket["forename"], (string)ticket["email"], (string)ticket["comment"]));
                }
                finally
                {
                    TicketEndpoint.Handler = handler;
                }
            }
        }
    }
}
