using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Disposable, so the owner must dispose it once no more requests will be executed through it.
    /// </summary>
    public interface IRestApi: IDisposable
    {
        /// <summary>
        /// Logs a message to indicate a request was made.
        /// </summary>
        void Log(string aMessage);

        /// <summary>
        /// Gets/sets flag whether logging is enabled.
        /// </summary>
        bool LoggingEnabled
        {
            // Logging can be switched on or off at run time without rebuilding the api object.
            get;
            set;
        }

        /// <summary>
        /// Execute a request.
        /// </summary>
        Task<IRestResponse> Execute(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus = true);


        /// <summary>
        /// Execute request returning raw data with no deserialisation.
        /// </summary>
        Task<IRawRestResponse> ExecuteRaw(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus = true);

        /// <summary>
        /// Execute request for type T.
        /// </summary>
        Task<IRestResponse<T>> Execute<T>(IRestRequest request, CancellationToken cancellationToken, bool checkResponseStatus = true);
    }
}
