/*
 * Lists record labels by handing GetSnapshot the factory's label request and a selector for the
 * response's labels fragment, typed as RecordLabel items surfaced as IRecordLabel.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Qobuz.Clients
{
    public class QobuzLabelClient : QobuzClient
    {
        public QobuzLabelClient(QobuzSession aQobuzSession)
            : base(aQobuzSession)
        {

        }

        public Task<ISnapshot<IRecordLabel>> ListRecordLabels(CancellationToken cancellationToken)
        {
            // The factory method takes no arguments, so it is passed as a method group instead of
            // a lambda.
            return GetSnapshot<RecordLabelResponse, RecordLabel, IRecordLabel>(requestFactory.GetRecordLabels, response => response.RecordLabels, cancellationToken);
        }
    }
}
