/*
 * Drives ProductRegistrationClient against a local ProductRegistrationServer through
 * LoopbackClients. A serial-number check returns only the products still due for registration.
 * Submitting the form registers a product, so later checks no longer list it. A form without an
 * email address comes back with the server's error text. A deferred check hides a product from
 * later checks without registering it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using garviZo;
using garviZo.RequestModels;
using meldaTo;
using Servers;
using Xunit;

namespace Tests.Clients
{
    public class ProductRegistrationTests
    {
        /// <summary>
        /// Builds a check request with one product per serial, all with the same product and room
        /// name; the room name holds a space so the encoding of the returned room name can be
        /// checked.
        /// </summary>
        private static SerialNumberCheckRequestModel Check(params string[] serials) => new SerialNumberCheckRequestModel
        {
            Products = serials.Select(sn => new SerialNumberCheckProduct { Sn = sn, ProductName = "Studio DSM", RoomName = "Living Room" }).ToList()
        };

        [Fact]
        public async Task ProductIsRegisteredWithTheService()
        {
            using (var server = new ProductRegistrationServer())
            {
                var client = new ProductRegistrationClient(new LoopbackClients(server), new Log());

                var due = await client.CheckSerialNumbers(Check("1000-0001", "2000-0042"), CancellationToken.None);
                // Of the two serials sent, only 2000-0042 is expected back as due, so 1000-0001
                // must be left out of the result.
                Assert.Equal(new[] { "2000-0042" }, due.ProductRegistrationInfos.Select(p => p.SerialNumber));
                // The room name comes back percent-encoded, with its space as %20, and the test
                // expects it in that form.
                Assert.Equal("Living%20Room", due.ProductRegistrationInfos[0].RoomName);

                var (ok, errors) = await client.SubmitRegistrationForm(new CRMFormSubmissionRequestModel
                {
                    Name = "A. Listener", EmailAddress = "listener@mail.example", Country = "GB", SerialNumbers = new[] { "2000-0042" }
                }, CancellationToken.None);

                Assert.True(ok);
                Assert.Null(errors);
                Assert.True(server.IsRegistered("2000-0042"));
                // After registration the same serial is checked again, and the due list must now
                // be empty.
                Assert.Empty((await client.CheckSerialNumbers(Check("2000-0042"), CancellationToken.None)).ProductRegistrationInfos);
            }
        }

        [Fact]
        public async Task RejectedFormGivesTheServiceErrors()
        {
            using (var server = new ProductRegistrationServer())
            {
                var client = new ProductRegistrationClient(new LoopbackClients(server), new Log());

                var (ok, errors) = await client.SubmitRegistrationForm(new CRMFormSubmissionRequestModel { Name = "A. Listener", SerialNumbers = new[] { "2000-0042" } }, CancellationToken.None);

                Assert.False(ok);
                // The errors part of the tuple carries the server's message as given; on success
                // it is null instead.
                Assert.Equal(new[] { "A valid email address is required." }, errors);
            }
        }

        [Fact]
        public async Task DeferredProductIsNotAskedAgain()
        {
            using (var server = new ProductRegistrationServer())
            {
                var client = new ProductRegistrationClient(new LoopbackClients(server), new Log());

                await client.DeferCheck(new[] { "2000-0042" }, CancellationToken.None);

                Assert.Empty((await client.CheckSerialNumbers(Check("2000-0042"), CancellationToken.None)).ProductRegistrationInfos);
                // Deferring only hides the product from checks: the server still has it
                // unregistered.
                Assert.False(server.IsRegistered("2000-0042"));
            }
        }
    }
}
