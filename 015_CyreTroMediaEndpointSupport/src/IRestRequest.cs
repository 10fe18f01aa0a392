using System.Collections.Generic;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// A request is also its own builder, so each builder call returns a request that can be
    /// chained or executed directly.
    /// </summary>
    public interface IRestRequest: IRestRequestBuilder
    {
        /// <summary>
        /// Url of resource.
        /// </summary>
        string Url { get; }

        /// <summary>
        /// HTTP method of resource. e.g. GET, POST, etc.
        /// </summary>
        EMethod Method { get; }

        /// <summary>
        /// Parameters of resource.
        /// </summary>
        IEnumerable<IRequestParameter> Parameters { get; }
    }
}
