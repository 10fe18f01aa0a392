/*
 * Presents one HTTP exchange as an OWIN environment dictionary for an application delegate. The
 * constructor seeds the standard owin.* request and response keys from the request and response
 * handler. It also adds cyretro.Request and cyretro.Response, which hold those two objects
 * themselves. Most dictionary operations pass straight to an inner dictionary. Only the indexer
 * setter also pushes status code, reason phrase and protocol to the response handler, so those
 * keys reach the response only when assigned through the indexer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Http.Owin
{
    class OwinEnvironment : IDictionary<string, object>
    {
        private readonly IHttpRx iRequest;
        private readonly IHttpTxHandler iResponseHandler;
        private readonly System.Threading.CancellationToken iCancellationToken;
        private readonly Action iCallback;
        /// <summary>
        /// Backing store for every key. The header and body entries hold the objects that the
        /// request and handler returned at construction, so changes made through them act on those
        /// objects.
        /// </summary>
        private readonly Dictionary<string, object> iEnvironment;

        public OwinEnvironment(IHttpRx aRequest, IHttpTxHandler aResponseHandler, System.Threading.CancellationToken aCancellationToken, Action aCallback)
        {
            iRequest = aRequest;
            iResponseHandler = aResponseHandler;
            iCancellationToken = aCancellationToken;
            iCallback = aCallback;

            iEnvironment = new Dictionary<string, object>();

            iEnvironment.Add("cyretro.Request", aRequest);
            iEnvironment.Add("cyretro.Response", aResponseHandler);

            iEnvironment.Add("owin.RequestMethod", aRequest.Method);
            iEnvironment.Add("owin.RequestPath", aRequest.Path);
            // The path base is empty, so the whole request path is in owin.RequestPath.
            iEnvironment.Add("owin.RequestPathBase", string.Empty);
            iEnvironment.Add("owin.RequestQueryString", aRequest.Query);
            iEnvironment.Add("owin.RequestProtocol", aRequest.Protocol);
            iEnvironment.Add("owin.RequestHeaders", aRequest.Headers);
            iEnvironment.Add("owin.RequestBody", aRequest.Stream);
            iEnvironment.Add("owin.RequestScheme", "http");

            // These three response entries are values copied at construction, so later changes
            // made directly on the handler do not show up in them.
            iEnvironment.Add("owin.ResponseStatusCode", aResponseHandler.StatusCode);
            iEnvironment.Add("owin.ResponseReasonPhrase", aResponseHandler.ReasonPhrase);
            iEnvironment.Add("owin.ResponseProtocol", aResponseHandler.Protocol);
            iEnvironment.Add("owin.ResponseHeaders", aResponseHandler.Headers);
            iEnvironment.Add("owin.ResponseBody", aResponseHandler.Stream);

            iEnvironment.Add("owin.CallCancelled", aCancellationToken);
            iEnvironment.Add("owin.Version", "1.0");
        }

        // Use this method to give the correct code on an unhandled request.
        public void SetStatusCode(int aValue)
        {
            iResponseHandler.StatusCode = aValue;
        }

        #region IDictionary<string, object> Members

        /// <summary>
        /// Only stores the value. Adding an existing key throws, and nothing added here is
        /// forwarded to the response handler.
        /// </summary>
        public void Add(string aKey, object aValue)
        {
            iEnvironment.Add(aKey, aValue);
        }

        public bool ContainsKey(string aKey)
        {
            return iEnvironment.ContainsKey(aKey);
        }

        public ICollection<string> Keys
        {
            get
            {
                return iEnvironment.Keys;
            }
        }

        public bool Remove(string aKey)
        {
            return iEnvironment.Remove(aKey);
        }

        public bool TryGetValue(string aKey, out object aValue)
        {
            return iEnvironment.TryGetValue(aKey, out aValue);
        }

        public ICollection<object> Values
        {
            get
            {
                return iEnvironment.Values;
            }
        }

        public object this[string aKey]
        {
            get
            {
                return iEnvironment[aKey];
            }
            set
            {
                // The entry is stored before forwarding, so a failed cast below still leaves the
                // new value in the dictionary.
                iEnvironment[aKey] = value;

                switch (aKey)
                {
                    // Unboxing needs a boxed int, so a long or string value throws
                    // InvalidCastException. For the two text keys, non-string values arrive at the
                    // handler as null.
                    case "owin.ResponseStatusCode":
                        // Set property - HTTP parser detects change and writes new value.
                        iResponseHandler.StatusCode = (int)value;
                        break;
                    case "owin.ResponseReasonPhrase":
                        // Set property - HTTP parser detects change and writes new value.
                        iResponseHandler.ReasonPhrase = value as string;
                        break;
                    case "owin.ResponseProtocol":
                        // Set property - HTTP parser detects change and writes new value.
                        iResponseHandler.Protocol = value as string;
                        break;
                }
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string, object>> Members

        public void Add(KeyValuePair<string, object> aItem)
        {
            iEnvironment.Add(aItem.Key, aItem.Value);
        }

        public void Clear()
        {
            iEnvironment.Clear();
        }

        public bool Contains(KeyValuePair<string, object> aItem)
        {
            return iEnvironment.Contains(aItem);
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, object>>)iEnvironment).CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return iEnvironment.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Removes by key alone, whether or not the stored value matches aItem.Value.
        /// </summary>
        public bool Remove(KeyValuePair<string, object> aItem)
        {
            return iEnvironment.Remove(aItem.Key);
        }

        #endregion

        #region IEnumerable<KeyValuePair<string, object>> Members

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return iEnvironment.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return iEnvironment.GetEnumerator();
        }

        #endregion
    }
}
