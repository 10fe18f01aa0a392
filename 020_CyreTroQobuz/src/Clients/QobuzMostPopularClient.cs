/*
 * Fetches most-popular items matching a query through GetSnapshot. The response wraps its items in
 * a most_popular object without paging fields, so the selector builds the page itself.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Qobuz.Clients
{
    public class QobuzMostPopularClient : QobuzClient, IQobuzMostPopularClient
    {
        public QobuzMostPopularClient(QobuzSession aQobuzSession)
            :base(aQobuzSession)
        {
        }

        public Task<ISnapshot<IItem>> SearchMostPopular(String query, CancellationToken cancellationToken)
        {
            return GetSnapshot<MostPopularResponse, IItem, IItem>(
                () =>
                {
                    return RestRequest.Get()
                        .WithUrl("most-popular/get")
                        .AddQueryString("query", query);
                },
                response => new DeserializableFragment<IItem>
                {
                    Items = response.MostPopular.Items,
                    Total = (UInt32)response.MostPopular.Items.Count,
                    Offset = 0,
                    Limit = 0
                }, cancellationToken);
        }
    }
}
