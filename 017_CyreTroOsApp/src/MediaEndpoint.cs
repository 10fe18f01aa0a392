/*
 * Serves one media source over HTTP. The first path segment of each request selects an action on
 * an IMediaEndpointHandler, and the handler's results are rendered as JSON. create returns a
 * session id from the handler, and destroy, browse, list, link, match, search and read each take a
 * session query value. Browse-style actions return a uint sequence that SendContainer turns into a
 * Total/Alpha object, while read returns datums that SendFragment renders. Path and subscriptions
 * go to the registration obtained at construction, and the descriptive properties forward to the
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    public class MediaEndpoint : IMediaEndpoint
    {
        /// <summary>
        /// Decode uses this to turn base64-decoded query bytes into text; the false only controls
        /// whether a byte order mark is written when encoding.
        /// </summary>
        private readonly System.Text.Encoding iEncoding;
        private readonly IMediaEndpointHandler iHandler;
        private readonly IMediaEndpointRegistration iMediaEndpointRegistration;
        /// <summary>
        /// This is the registration path with "res" appended, so URLs built under Path reach
        /// HandleRequest with "res" first and are passed on to the handler.
        /// </summary>
        private readonly IEnumerable<string> iPath;
        private readonly meldaTo.ILog log;

        public MediaEndpoint(IMediaEndpointHandler aHandler, Func<IMediaEndpoint, IMediaEndpointRegistration> aRegistrar, meldaTo.ILog log)
        {
            iEncoding = new System.Text.UTF8Encoding(false);
            iHandler = aHandler;
            // The registrar receives this before iPath and log are assigned, so during that call
            // Path returns null and log is null. iHandler is already set, so forwarding properties
            // such as Id work.
            iMediaEndpointRegistration = aRegistrar(this);
            iPath = iMediaEndpointRegistration.Path.Concat(new string[] { "res" });
            this.log = log;
        }

        /// <summary>
        /// Reads locale as a comma-separated list, or null when absent; for example "en-GB,fr"
        /// becomes ["en-GB","fr"]. It asks the handler for a new session and sends the id back as a
        /// JSON string, and a null session is only logged.
        /// </summary>
        private void HandleRequestCreate(IHttpRequest aRequest, ILri aLri)
        {
            try
            {
                string locale = aLri["locale"];
                string[] locales = null;
                if (locale != null)
                    locales = locale.Split(new char[] { ',' });
                string session = iHandler.Create(locales);
                if (session != null)
                {
                    aRequest.Send(new JsonString(session));
                }
                else
                    log.Write($"MediaEndpoint.HandleRequestCreate: session not created: {locales}, {locale}");
            }
            catch (Exception e)
            {
                log.Write($"MediaEndpoint.HandleRequestCreate: error: {e}");
                aRequest.SendInternalServerError(e);
            }
        }

        /// <summary>
        /// Uses the same locale handling as create. The handler returns tab names joined by
        /// semicolons, which are sent as a JSON array: "Artists;Albums" becomes
        /// ["Artists","Albums"]. An empty string from the handler gives [""], because Split keeps
        /// the single empty element.
        /// </summary>
        private void HandleRequestTabs(IHttpRequest aRequest, ILri aLri)
        {
            try
            {
                string locale = aLri["locale"];
                string[] locales = null;
                if (locale != null)
                    locales = locale.Split(new char[] { ',' });
                string tabs = iHandler.Tabs(locales);
                if (tabs != null)
                {
                    string[] tabList = tabs.Split(new char[] { ';' });
                    aRequest.Send(new JsonArray(tabList.Select(v => new JsonString(v))));
                }
                else
                    log.Write($"MediaEndpoint.HandleRequestTabs: tab not found: {locales}, {locale}");
            }
            catch (Exception e)
            {
                log.Write($"MediaEndpoint.HandleRequestTabs: error: {e}");
                aRequest.SendInternalServerError(e);
            }
        }

        /// <summary>
        /// Ends the session named by the session query value and replies with JSON null. A missing
        /// session falls through to not found, and a handler exception becomes an internal server
        /// error.
        /// </summary>
        private void HandleRequestDestroy(IHttpRequest aRequest, ILri aLri)
        {
            try
            {
                string session = aLri.Query["session"];
                if (session != null)
                {
                    iHandler.Destroy(session);
                    aRequest.Send(JsonValue.Null);
                    return;
                }
                else
                    log.Write($"MediaEndpoint.HandleRequestDestroy: session not found: {session}");
            }
            catch (Exception e)
            {
                log.Write($"MediaEndpoint.HandleRequestDestroy: error: {e}");
                aRequest.SendInternalServerError(e);
                return;
            }

            aRequest.SendNotFound();
        }

        /// <summary>
        /// Needs both session and id. The handler's uint sequence goes through SendContainer, and a
        /// missing value or an empty or null result is logged and then answered with not found. On
        /// an exception the request path and query are also logged before the server error is sent.
        /// </summary>
        private void HandleRequestBrowse(IHttpRequest aRequest, ILri aLri)
        {
            try
            {
                string session = aLri.Query["session"];
                if (session != null)
                {
                    string id = aLri.Query["id"];
                    if (id != null)
                    {
                        JsonValue browsing = SendContainer(aRequest, iHandler.Browse(session, id));
                        if (browsing != null)
                        {
                            aRequest.Send(browsing);
                            return;
                        }
                        else
                            log.Write($"MediaEndpoint.HandleRequestBrowse: container not sent: {session}, {id}");
                    }
                    else
                        log.Write($"MediaEndpoint.HandleRequestBrowse: id not specified: {session}");
                }
                else
                    log.Write($"MediaEndpoint.HandleRequestBrowse: session not specified");
            }
            catch (Exception e)
            {
                log.Write($"MediaEndpoint.HandleRequestBrowse: error: {e}");
                if (aRequest.Path != null)
                    log.Write("path: " + string.Join("/", aRequest.Path));
                if (aRequest.Query != null)
                    log.Write(aRequest.Query);
                aRequest.SendInternalServerError(e);
                return;
            }
            aRequest.SendNotFound();
        }

        /// <summary>
        /// Works like browse but selects by a numeric tag. uint.TryParse rejects signs, fractions
        /// and values above 4294967295, so a tag of "-1" or "3.5" ends in not found.
        /// </summary>
        private void HandleRequestList(IHttpRequest aRequest, ILri aLri)
        {
            try
            {
                string session = aLri.Query["session"];
                if (session != null)
                {
                    string tag = aLri.Query["tag"];
                    if (tag != null)
                    {
                        uint tagValue;
                        if (uint.TryParse(tag, out tagValue))
                        {
                            JsonValue listing = SendContainer(aRequest, iHandler.List(session, tagValue));
                            if (listing != null)
                            {
                                aRequest.Send(listing);
                                return;
                            }
                            else
                                log.Write($"MediaEndpoint.HandleRequestList: container not sent: {session}, {tagValue}");
                        }
                        else
                            log.Write($"MediaEndpoint.HandleRequestList: failed to parse tag : {session}, {tag}");
                    }
                    else
                        log.Write($"MediaEndpoint.HandleRequestList: tag not specified: {session}");
                }
                else
                    log.Write($"MediaEndpoint.HandleRequestList: session not specified");
            }
            catch (Exception e)
            {
                log.Write($"MediaEndpoint.HandleRequestList: error: {e}");
                aRequest.SendInternalServerError(e);
                return;
            }
            aRequest.SendNotFound();
        }

        /// <summary>
        /// Needs session, a numeric tag and val, a base64-encoded UTF-8 string that is decoded
        /// before the handler sees it; for example val=YWJj is passed as "abc". Failure paths match
        /// list.
        /// </summary>
        private void HandleRequestLink(IHttpRequest aRequest, ILri aLri)
        {
            try
            {
                string session = aLri.Query["session"];
                if (session != null)
                {
                    string tag = aLri.Query["tag"];
                    if (tag != null)
                    {
                        uint tagValue;
                        if (uint.TryParse(tag, out tagValue))
                        {
                            string val = aLri.Query["val"];
                            if (val != null)
                            {
                                JsonValue linking = SendContainer(aRequest, iHandler.Link(session, tagValue, Decode(val)));
                                if (linking != null)
                                {
                                    aRequest.Send(linking);
                                    return;
                                }
                                else
                                    log.Write($"MediaEndpoint.HandleRequestLink: container not sent: {session}, {tagValue}, {val}");
                            }
                            else
                                log.Write($"MediaEndpoint.HandleRequestLink: no value specified : {session}, {tag}");
                        }
                        else
                            log.Write($"MediaEndpoint.HandleRequestLink: failed to parse tag : {session}, {tag}");
                    }
                    else
                        log.Write($"MediaEndpoint.HandleRequestLink: tag not specified: {session}");
                }
                else
                    log.Write($"MediaEndpoint.HandleRequestLink: session not specified");
            }
            catch (Exception e)
            {
                log.Write($"MediaEndpoint.HandleRequestLink: error: {e}");
                aRequest.SendInternalServerError(e);
                return;
            }
            aRequest.SendNotFound();
        }

        /// <summary>
        /// Takes the same session, tag and encoded val as link but asks the handler to match; the
        /// result and failure paths are identical to link.
        /// </summary>
        private void HandleRequestMatch(IHttpRequest aRequest, ILri aLri)
        {
            try
            {
                string session = aLri.Query["session"];
                if (session != null)
                {
                    string tag = aLri.Query["tag"];
                    if (tag != null)
                    {
                        uint tagValue;
                        if (uint.TryParse(tag, out tagValue))
                        {
                            string val = aLri.Query["val"];
                            if (val != null)
                            {
                                JsonValue matching = SendContainer(aRequest, iHandler.Match(session, tagValue, Decode(val)));
                                if (matching != null)
                                {
                                    aRequest.Send(matching);
                                    return;
                                }
                                else
                                    log.Write($"MediaEndpoint.HandleRequestMatch: container not sent: {session}, {tagValue}, {val}");
                            }
                            else
                                log.Write($"MediaEndpoint.HandleRequestMatch: no value specified : {session}, {tag}");
                        }
                        else
                            log.Write($"MediaEndpoint.HandleRequestMatch: failed to parse tag : {session}, {tag}");
                    }
                    else
                        log.Write($"MediaEndpoint.HandleRequestMatch: tag not specified: {session}");
                }
                else
                    log.Write($"MediaEndpoint.HandleRequestMatch: session not specified");
            }
            catch (Exception e)
            {
                log.Write($"MediaEndpoint.HandleRequestMatch: error: {e}");
                aRequest.SendInternalServerError(e);
                return;
            }
            aRequest.SendNotFound();
        }

        /// <summary>
        /// Searches within a session by free text. val is base64-decoded as in link and match, and
        /// no tag is involved.
        /// </summary>
        private void HandleRequestSearch(IHttpRequest aRequest, ILri aLri)
        {
            try
            {
                string session = aLri.Query["session"];
                if (session != null)
                {
                    string val = aLri.Query["val"];
                    if (val != null)
                    {
                        JsonValue searching = SendContainer(aRequest, iHandler.Search(session, Decode(val)));
                        if (searching != null)
                        {
                            aRequest.Send(searching);
                            return;
                        }
                        else
                            log.Write($"MediaEndpoint.HandleRequestSearch: container not sent: {session}, {val}");
                    }
                    else
                        log.Write($"MediaEndpoint.HandleRequestSearch: value not specified: {session}");
                }
                else
                    log.Write($"MediaEndpoint.HandleRequestSearch: session not specified");
            }
            catch (Exception e)
            {
                log.Write($"MediaEndpoint.HandleRequestSearch: error: {e}");
                aRequest.SendInternalServerError(e);
                return;
            }
            aRequest.SendNotFound();
        }

        /// <summary>
        /// Unlike the other actions, a missing or unparsable session, index or count gets a bad
        /// request carrying the logged message. The handler's work here is asynchronous, and Wait
        /// keeps this call blocked until the continuation has finished sending the response.
        /// </summary>
        private void HandleRequestRead(IHttpRequest aRequest, ILri aLri)
        {
            string session;
            uint index, count;
            try
            {
                session = aLri.Query["session"];
                if (session != null)
                {
                    string indexString = aLri.Query["index"];
                    if (indexString != null)
                    {
                        if (uint.TryParse(indexString, out index))
                        {
                            string countString = aLri.Query["count"];
                            if (countString != null)
                            {
                                if (uint.TryParse(countString, out count))
                                {
                                    // The continuation runs once the handler's task has ended. A
                                    // faulted task sends its AggregateException as a server error.
                                    // A completed task's datums go through SendFragment, and a
                                    // null result becomes a bad request.
                                    iHandler.Read(session, index, count).ContinueWith(t =>
                                    {
                                        string message;
                                        if (t.IsCanceled || t.IsFaulted)
                                        {
                                            if (t.IsFaulted)
                                            {
                                                message = $"MediaEndpoint.HandleRequestRead: error: {session}, {index}, {count} {t.Exception}";
                                                log.Write(message);
                                                aRequest.SendInternalServerError(t.Exception);
                                            }
                                        }
                                        else
                                        {
                                            JsonValue reading = SendFragment(aRequest, t.Result);
                                            if (reading != null)
                                            {
                                                aRequest.Send(reading);
                                            }
                                            else
                                            {
                                                message = $"MediaEndpoint.HandleRequestRead: fragment not sent: {session}, {index}, {count}";
                                                log.Write(message);
                                                aRequest.SendBadRequest(message);
                                            }
                                        }
                                    }).Wait();
                                    return;
                                }
                                else
                                {
                                    string message = $"MediaEndpoint.HandleRequestRead: count not valid: {session}, {index}, {countString}";
                                    log.Write(message);
                                    aRequest.SendBadRequest(message);
                                }
                            }
                            else
                            {
                                string message = $"MediaEndpoint.HandleRequestRead: count not specified: {session}, {index}";
                                log.Write(message);
                                aRequest.SendBadRequest(message);
                            }
                        }
                        else
                        {
                            string message = $"MediaEndpoint.HandleRequestRead: index not valid: {session}, {indexString}";
                            log.Write(message);
                            aRequest.SendBadRequest(message);
                        }
                    }
                    else
                    {
                        string message = $"MediaEndpoint.HandleRequestRead: index not specified: {session}";
                        log.Write(message);
                        aRequest.SendBadRequest(message);
                    }
                }
                else
                {
                    string message = $"MediaEndpoint.HandleRequestRead: session not specified";
                    log.Write(message);
                    aRequest.SendBadRequest(message);
                }
                return;
            }
            catch (Exception e)
            {
                log.Write($"MediaEndpoint.HandleRequestRead: error: {e}");
                aRequest.SendInternalServerError(e);
                return;
            }
            aRequest.SendNotFound();
        }

        /// <summary>
        /// Converts base64 text to a UTF-8 string, so "YWJj" gives "abc". Invalid base64 throws
        /// FormatException, which the calling handlers' catch blocks turn into an internal server
        /// error.
        /// </summary>
        private string Decode(string aValue)
        {
            byte[] data = System.Convert.FromBase64String(aValue);
            return iEncoding.GetString(data, 0, data.Length);
        }

        /// <summary>
        /// Renders a datum as {"Id":..., "Type":[tag ids], "Metadata":[entries]}, where the pair
        /// overload below builds each metadata entry as an array.
        /// </summary>
        private JsonValue Convert(IMediaDatum aValue)
        {
            var list = new JsonObject();
            list.Add("Id", new JsonString(aValue.Id));
            list.Add("Type", Convert(aValue.Type));
            var array = new JsonArray();
            foreach (KeyValuePair<ITag, IMediaValue> pair in aValue)
                array.Add(Convert(pair));
            list.Add("Metadata", array);
            return list;
        }

        /// <summary>
        /// Tag ids are sent as strings, so tags 3 and 17 give ["3","17"].
        /// </summary>
        private JsonValue Convert(IEnumerable<ITag> aValue)
        {
            JsonArray result = new JsonArray();
            foreach (ITag tag in aValue)
                result.Add(new JsonString(tag.Id.ToString()));
            return result;
        }

        /// <summary>
        /// Flattens one metadata entry into an array whose first element is the tag id and whose
        /// remaining elements are its values. Tag 5 with values "a" and "b" gives ["5","a","b"],
        /// and a tag with no values gives ["5"].
        /// </summary>
        private JsonValue Convert(KeyValuePair<ITag, IMediaValue> aValue)
        {
            JsonArray result = new JsonArray();
            result.Add(new JsonString(aValue.Key.Id.ToString()));
            foreach (string value in aValue.Value.Values)
                result.Add(new JsonString(value));
            return result;
        }

        /// <summary>
        /// Builds the JSON but does not send it. A null sequence returns null so HandleRequestRead
        /// can answer with a bad request, while an empty sequence gives [].
        /// </summary>
        private JsonValue SendFragment(IHttpRequest aRequest, IEnumerable<IMediaDatum> aValue)
        {
            if (aValue != null)
            {
                var array = new JsonArray();
                foreach (IMediaDatum datum in aValue)
                    array.Add(Convert(datum));
                return array;
            }
            return null;
        }

        /// <summary>
        /// Only builds the reply: the first uint is Total and the rest form Alpha. [120, 10, 25,
        /// 40] gives {"Total":120,"Alpha":[10,25,40]}, and [120] gives Alpha as JSON null via
        /// GetMap. Null or empty input returns null, which the callers treat as not found.
        /// </summary>
        private JsonValue SendContainer(IHttpRequest aRequest, IEnumerable<uint> aValue)
        {
            if ((aValue != null) && (aValue.Any()))
            {
                var contanier = new JsonObject();
                contanier.Add("Total", new JsonInteger(aValue.First()));
                contanier.Add("Alpha", GetMap(aValue.Skip(1)));
                return contanier;
            }
            return null;
        }

        private JsonValue GetMap(IEnumerable<uint> aValue)
        {
            if (aValue.Any())
                return new JsonArray(aValue.Select(v => new JsonInteger(v)));
            return JsonValue.Null;
        }

        /// <summary>
        /// These descriptive properties read through to the handler each time instead of being
        /// cached here.
        /// </summary>
        public string Id { get { return iHandler.Id; } }

        public string Artwork { get { return iHandler.Artwork; } }

        public IEnumerable<string> Attributes { get { return iHandler.Attributes; } }

        public IWatchable<bool> Enabled { get { return iHandler.Enabled; } }

        /// <summary>
        /// Dispatches on the first path segment using exact, case-sensitive string matching; an
        /// empty path or an unknown segment gets not found. Only "res" passes aLri.Pop() on to the
        /// handler. The other actions receive aLri unchanged and read their arguments from it.
        /// </summary>
        public void HandleRequest(IHttpRequest aRequest, ILri aLri)
        {
            if (aLri.Any())
            {
                switch (aLri.First())
                {
                    case "res":
                        iHandler.HandleRequest(aRequest, aLri.Pop());
                        return;
                    case "create":
                        HandleRequestCreate(aRequest, aLri);
                        return;
                    case "tabs":
                        HandleRequestTabs(aRequest, aLri);
                        return;
                    case "destroy":
                        HandleRequestDestroy(aRequest, aLri);
                        return;
                    case "browse":
                        HandleRequestBrowse(aRequest, aLri);
                        return;
                    case "list":
                        HandleRequestList(aRequest, aLri);
                        return;
                    case "link":
                        HandleRequestLink(aRequest, aLri);
                        return;
                    case "match":
                        HandleRequestMatch(aRequest, aLri);
                        return;
                    case "search":
                        HandleRequestSearch(aRequest, aLri);
                        return;
                    case "favourite":
                        return;
                    case "read":
                        HandleRequestRead(aRequest, aLri);
                        return;
                    default:
                        break;
                }
            }

            aRequest.SendNotFound();
        }

        public string Info { get { return iHandler.Info; } }

        public IWatchable<string> Name { get { return iHandler.Name; } }

        public string Type { get { return iHandler.Type; } }

        public string Url { get { return iHandler.Url; } }

        public IEnumerable<string> Path { get { return iPath; } }

        /// <summary>
        /// Update, Add, Remove and Dispose all forward to the registration obtained in the
        /// constructor. Disposing the endpoint disposes only that registration, not the handler.
        /// </summary>
        public void Update(string aId, uint aSequence)
        {
            iMediaEndpointRegistration.Update(aId, aSequence);
        }

        public void Add(string aId, Action<string, int> aHandler)
        {
            iMediaEndpointRegistration.Add(aId, aHandler);
        }

        public void Remove(string aId)
        {
            iMediaEndpointRegistration.Remove(aId);
        }

        public void Dispose()
        {
            iMediaEndpointRegistration.Dispose();
        }
    }
}
