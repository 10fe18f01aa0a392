/*
 * Builds HTTP requests fluently. A static factory fixes the method, then each call appends a
 * tagged parameter to one ordered list and returns the same instance for chaining. Ids must be
 * non-empty and values non-null. Body parameters are rejected for GET and DELETE. Nothing is sent
 * here; consumers read Url, Method and Parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.MediaEndpoint.Support
{
    public class RestRequest : IRestRequest, IRestRequestBuilder
    {
        /// <summary>
        /// Keeps insertion order and allows duplicate ids, so adding the same header or field twice
        /// gives two entries.
        /// </summary>
        List<IRequestParameter> parameters;

        /// <summary>
        /// The constructor is internal, so outside code gets instances only through the static
        /// factories.
        /// </summary>
        internal RestRequest(EMethod method)
        {
            Method = method;
            parameters = new List<IRequestParameter>();
        }

        #region Implementation of IRestRequest

        public string Url { get; private set; }

        public EMethod Method { get; private set; }

        public IEnumerable<IRequestParameter> Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Nothing checks the URL, and a second call replaces the first value.
        /// </summary>
        public IRestRequest WithUrl(string url)
        {
            Url = url;
            return this;
        }        

        public IRestRequest AddUrlSegment(string id, object value)
        {
            EnsureArguements(id, value);

            parameters.Add(new RequestParameter(EParameterType.UrlSegment, id, value));
            return this;
        }

        public IRestRequest AddQueryString(string id, object value)
        {
            EnsureArguements(id, value);

            // Arrays and lists expand into one entry per element with the same id. For example,
            // "tag" with {"a","b"} gives tag=a and tag=b. Elements are not null-checked, and other
            // sequences, such as sets, stay a single entry.
            if (value is Array || value is System.Collections.IList)
            {
                foreach (var containedValue in value as System.Collections.IEnumerable)
                    parameters.Add(new RequestParameter(EParameterType.QueryString, id, containedValue));
            }
            else
            {
                parameters.Add(new RequestParameter(EParameterType.QueryString, id, value));
            }

            return this;
        }

        public IRestRequest AddToRequestBody(string id, object value)
        {
            EnsureArguements(id, value);

            // The id and null checks run before this, so a bad argument on a GET reports
            // ArgumentException rather than InvalidOperationException.
            if (Method == EMethod.GET || Method == EMethod.DELETE)
            {
                throw new InvalidOperationException("Request of type: " + Method.ToString() + " doesn't support request body parameters");
            }

            parameters.Add(new RequestParameter(EParameterType.RequestBody, id, value));
            return this;
        }

        public IRestRequest AddToRequestBodyJson(object value)
        {
            if (value == null)
            {
                throw new ArgumentException("Value of paramater can't be null");
            }

            if (Method == EMethod.GET || Method == EMethod.DELETE)
            {
                throw new InvalidOperationException("Request of type: " + Method.ToString() + " doesn't support request body parameters");
            }

            // The id is empty because the whole object is the body, and each call adds another
            // entry.
            parameters.Add(new RequestParameter(EParameterType.RequestBodyJson, string.Empty, value));
            return this;
        }

        public IRestRequest RemoveRequestParameter(IRequestParameter parameter)
        {
            // RequestParameter does not override Equals, so the removal matches by reference and
            // needs an instance taken from Parameters; if nothing matches, the list is left
            // unchanged.
            parameters.Remove(parameter);
            return this;
        }

        public IRestRequest AddHeader(string header, object value)
        {
            // A single value is wrapped in a one-element array so it goes through the sequence
            // overload's checks.
            return AddHeader(header, new[] { value });
        }

        public IRestRequest AddHeader(string header, IEnumerable<object> value)
        {
            EnsureArguements(header, value);

            // Every element is checked for null, while an empty sequence is accepted and stored.
            if (value.Any(v => v == null))
            {
                throw new ArgumentException("Header value contents a 'null' value.");
            }

            parameters.Add(new RequestParameter(EParameterType.Header, header, value));
            return this;
        }

        #endregion

        /// <summary>
        /// Shared by all keyed adders, and it throws ArgumentException before anything is added to
        /// the list.
        /// </summary>
        private void EnsureArguements(string id, object value)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Parameter can't have null or empty id value.");
            }

            if (value == null)
            {
                throw new ArgumentException("Value of paramater can't be null");
            }
        }

        #region Static Constructors

        /// <summary>
        /// Each factory returns a new request with an empty parameter list.
        /// </summary>
        public static IRestRequest Get()
        {
            return new RestRequest(EMethod.GET);
        }

        public static IRestRequest Post()
        {
            return new RestRequest(EMethod.POST);
        }

        public static IRestRequest Put()
        {
            return new RestRequest(EMethod.PUT);
        }

        public static IRestRequest Delete()
        {
            return new RestRequest(EMethod.DELETE);
        }

        public static IRestRequest Patch()
        {
            return new RestRequest(EMethod.PATCH);
        }

        #endregion

    }
}
