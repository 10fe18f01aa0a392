using System.Collections.Generic;
namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Defines a REST request interface.
    /// </summary>
    public interface IRestRequestBuilder
    {
        /// <summary>
        /// Every builder method returns IRestRequest so calls can be chained in a single
        /// expression.
        /// </summary>
        IRestRequest WithUrl(string url);

        /// <summary>
        /// Sets the URL segment for the given name and value.
        /// </summary>
        /// <param name="id">Id of the segment in the URL. e.g. id in .../users/{id}</param>
        /// <param name="value">Value of the segment.</param>
        IRestRequest AddUrlSegment(string id, object value);

        /// <param name="key">Query string key</param>
        /// <param name="value">Value of query string.</param>
        IRestRequest AddQueryString(string key, object value);

        /// <param name="key">Key to add to request body.</param>
        /// <param name="value">Value of request body.</param>
        IRestRequest AddToRequestBody(string key, object value);

        /// <param name="value">Object to serialize to JSON and add to request body.</param>
        IRestRequest AddToRequestBodyJson(object value);

        /// <summary>
        /// Add header to the request.
        /// </summary>
        /// <param name="header">Http header to add to request.</param>
        /// <param name="value">Value to add to Http header.</param>
        IRestRequest AddHeader(string header, object value);

        /// <summary>
        /// Add header to the request. Values supplied as series of values in enumerable will be combined to a single
        /// comma-delimited string.
        /// http://tools.ietf.org/html/rfc2616#section-2.2
        /// </summary>
        /// <param name="header">Http header to add to request.</param>
        /// <param name="values">Value(s) to add to Http header.</param>
        IRestRequest AddHeader(string header, IEnumerable<object> values);

        /// <summary>
        /// Removes the given request parameter from the request builder.
        /// </summary>
        IRestRequest RemoveRequestParameter(IRequestParameter parameter);
    }
}
