/*
 * Keeps a tree of JSON properties, serves it over HTTP and reports each change as a numbered
 * event. PropertyManager makes one lock object shared by the root, every child node and every
 * value, so reads, writes, structure changes and value updates are serialised. A value's Update
 * runs the caller's action and bumps its sequence; each parent prefixes its label, and
 * PropertyNodeRoot joins the labels with dots and schedules the session event. Adding or removing
 * a child bumps the owning node's own sequence instead. Reading a node with an empty id returns an
 * object of all its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Http;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Holds a JSON value replaced through Value; the setter swaps it inside the property's Update
    /// so an event follows.
    /// </summary>
    public class PropertyJson : IDisposable
    {
        private readonly IPropertyValue iProperty;
        private JsonValue iValue;

        public PropertyJson(IPropertyNode aNode, string aLabel, JsonValue aValue)
        {
            iValue = aValue;
            iProperty = aNode.Add(aLabel, HandleRequest);
        }

        private JsonValue HandleRequest()
        {
            // Locks the property object itself, which is a different lock from the shared tree
            // lock that the setter's Update takes.
            lock (iProperty)
            {
                return iValue;
            }
        }

        public JsonValue Value
        {
            set
            {
                iProperty.Update(() => iValue = value);
            }
        }

        public void Dispose()
        {
            iProperty.Dispose();
        }
    }

    /// <summary>
    /// Like PropertyJson, but each new string is wrapped in a JsonString before it is stored.
    /// </summary>
    public class PropertyString : IDisposable
    {
        private readonly IPropertyValue iProperty;
        private JsonString iValue;

        public PropertyString(IPropertyNode aNode, string aLabel, string aValue)
        {
            iValue = new JsonString(aValue);
            // Added through the Func<JsonValue> extension, so writes to it return null.
            iProperty = aNode.Add(aLabel, HandleRequest);
        }

        private JsonValue HandleRequest()
        {
            return iValue;
        }

        public string Value
        {
            set
            {
                iProperty.Update(() => iValue = new JsonString(value));
            }
        }

        public void Dispose()
        {
            iProperty.Dispose();
        }
    }

    internal class PropertyValue : IPropertyAccessor, IPropertyValue, IDisposable
    {
        private readonly object iLock;
        private readonly IPropertyParent iParent;
        private readonly string iLabel;
        /// <summary>
        /// Called with null for a read and with the posted value for a write; a null result means
        /// not found.
        /// </summary>
        private readonly Func<JsonValue, JsonValue> iHandler;
        private readonly List<string> iId;
        /// <summary>
        /// Starts at 0 and is incremented before use, so the first event carries 1; in the default
        /// unchecked context it wraps to 0 after uint's maximum.
        /// </summary>
        private uint iSequence;

        public PropertyValue(object aLock, IPropertyParent aParent, string aLabel, Func<JsonValue, JsonValue> aHandler)
        {
            iLock = aLock;
            iParent = aParent;
            iLabel = aLabel;
            iHandler = aHandler;
            iId = new List<string>();
            iId.Add(iLabel);
            iSequence = 0;
        }

        #region IPropertyAccessor

        /// <summary>
        /// A value is a leaf: any remaining id segments make the read return null.
        /// </summary>
        public JsonValue Read(IEnumerable<string> aId)
        {
            if (!aId.Any())
            {
                return iHandler(null);
            }

            return null;
        }

        public JsonValue Write(IEnumerable<string> aId, JsonValue aValue)
        {
            if (!aId.Any())
            {
                return iHandler(aValue);
            }

            return null;
        }

        #endregion

        #region IPropertyValue

        public void Update(Action aAction)
        {
            // The action and the event share one lock, so a reader holding that lock sees the new
            // value and its new sequence together.
            lock (iLock)
            {
                aAction();
                iParent.Update(iId, ++iSequence);
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            lock (iLock)
            {
                // Removes this label from the parent, which bumps the parent's structure sequence.
                iParent.Destroy(iLabel);
            }
        }

        #endregion
    }

    /// <summary>
    /// Shared base for the root and child nodes: a label, a children table keyed by label, and a
    /// structure sequence; subclasses decide how an update propagates upward.
    /// </summary>
    internal abstract class PropertyNode : IPropertyAccessor, IPropertyParent, IPropertyNode, IDisposable
    {
        protected readonly object iLock;
        protected readonly string iLabel;
        protected readonly List<string> iId;
        private uint iSequence;
        protected readonly Dictionary<string, IPropertyAccessor> iReaders;

        protected PropertyNode(object aLock, string aLabel)
        {
            iLock = aLock;
            iLabel = aLabel;
            iId = new List<string>();
            iId.Add(iLabel);
            iSequence = 0;
            iReaders = new Dictionary<string, IPropertyAccessor>();
        }

        /// <summary>
        /// A structure change is reported with an empty sub-id, so the event names this node
        /// itself.
        /// </summary>
        private void Update()
        {
            Update(Enumerable.Empty<string>(), ++iSequence);
        }

        #region IPropertyAccessor

        public JsonValue Read(IEnumerable<string> aId)
        {
            if (aId.Any())
            {
                string id = aId.First();

                IPropertyAccessor reader;

                if (iReaders.TryGetValue(id, out reader))
                {
                    return reader.Read(aId.Skip(1));
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // Example: a node with children "es" and "me" returns {"es": ..., "me": {...}},
                // each child being read recursively with an empty id.
                return new JsonObject(iReaders.Select(kvp => new KeyValuePair<string, JsonValue>(kvp.Key, kvp.Value.Read(Enumerable.Empty<string>()))));
            }
        }

        public JsonValue Write(IEnumerable<string> aId, JsonValue aValue)
        {
            if (aId.Any())
            {
                string id = aId.First();

                IPropertyAccessor reader;

                if (iReaders.TryGetValue(id, out reader))
                {
                    return reader.Write(aId.Skip(1), aValue);
                }
            }

            // An empty id or unknown child gives null, so a node cannot be written as a whole.
            return null;
        }

        #endregion

        #region IPropertyParent

        public abstract void Update(IEnumerable<string> aId, uint aSequence);

        /// <summary>
        /// No lock here; the callers, PropertyValue.Dispose and PropertyNodeChild.Dispose, already
        /// hold the shared lock.
        /// </summary>
        public void Destroy(string aLabel)
        {
            iReaders.Remove(aLabel);

            Update();
        }

        #endregion

        #region IPropertyNode
        public IPropertyNode Add(string aLabel)
        {
            lock (iLock)
            {
                PropertyNodeChild node = new PropertyNodeChild(iLock, aLabel, this);

                // A duplicate label throws from Dictionary.Add before any event is raised.
                iReaders.Add(aLabel, node);

                Update();
                return node;
            }
        }

        public IPropertyValue Add(string aLabel, Func<JsonValue, JsonValue> aHandler)
        {
            lock (iLock)
            {
                PropertyValue property = new PropertyValue(iLock, this, aLabel, aHandler);

                iReaders.Add(aLabel, property);

                Update();
                return property;
            }
        }

        #endregion

        #region IDisposable

        public virtual void Dispose()
        {
            // Children must be removed before a node is disposed.
            Do.Assert(iReaders.Count == 0);
        }

        #endregion
    }

    internal class PropertyNodeChild : PropertyNode
    {
        private readonly IPropertyParent iParent;

        public PropertyNodeChild(object aLock, string aLabel, IPropertyParent aParent)
            : base(aLock, aLabel)

        {
            iParent = aParent;
        }

        /// <summary>
        /// Prefixes this node's label, so value "ep1" under child "me" reaches the root as
        /// ["me","ep1"].
        /// </summary>
        public override void Update(IEnumerable<string> aId, uint aSequence)
        {
            iParent.Update(iId.Concat(aId), aSequence);
        }

        #region IDisposable

        public override void Dispose()
        {
            lock (iLock)
            {
                // Checks for leftover children before detaching from the parent.
                base.Dispose();

                iParent.Destroy(iLabel);
            }
        }

        #endregion
    }

    /// <summary>
    /// Top of the tree, labelled "ps"; turns each id path into a dotted event name on its own
    /// session.
    /// </summary>
    internal class PropertyNodeRoot : PropertyNode
    {
        private readonly IEventManager iManager;
        private IEventSession iSession;

        public PropertyNodeRoot(object aLock, IEventManager aManager)
            : base(aLock, "ps")
        {
            iManager = aManager;

            iManager.Execute(() =>
            {
                iSession = iManager.Create();
            });
        }

        public override void Update(IEnumerable<string> aId, uint aSequence)
        {
            // Joined before scheduling; for example ["me","ep1"] becomes "ps.me.ep1", and a root
            // structure change becomes "ps".
            string id = string.Join(".", iId.Concat(aId));

            iManager.Schedule(() =>
            {
                iSession.Set(id, aSequence);
            });
        }

        #region IDisposable

        public override void Dispose()
        {
            lock (iLock)
            {
                base.Dispose();

                iManager.Execute(() =>
                {
                    iSession.Dispose();
                });
            }
        }

        #endregion
    }

    /// <summary>
    /// Public entry to the tree: creates the shared lock and the root, and publishes the event
    /// endpoint under "es".
    /// </summary>
    public class PropertyManager : IPropertyAccessor, IPropertyNode, IDisposable
    {
        private readonly object iLock;
        private readonly PropertyNodeRoot iRoot;
        private readonly PropertyString iEndpoint;

        public PropertyManager(IEventManager aEventManager)
        {
            iLock = new object();
            iRoot = new PropertyNodeRoot(iLock, aEventManager);
            iEndpoint = new PropertyString(iRoot, "es", GetEndpoint(aEventManager));
        }

        private string GetEndpoint(IEventManager aEventManager)
        {
            IPEndPointPortable endpoint = aEventManager.Endpoint;
            return endpoint == null ? "0.0.0.0:0" : endpoint.ToString();
        }

        #region IHttpMux

        /// <summary>
        /// GET reads the LRI path; POST parses the body as JSON and writes it. A null result, or
        /// any other method, gets SendNotFound. The work runs on a new task.
        /// </summary>
        public System.Threading.Tasks.Task HandleRequest(IHttpRequest aRequest, ILri aLri)
        {
            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (aRequest.Method == "GET")
                {
                    JsonValue json = Read(aLri.Path);

                    if (json != null)
                    {
                        aRequest.Send(json);
                        return;
                    }
                }
                else if (aRequest.Method == "POST")
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(aRequest.RequestBody))
                    {
                        var value = JsonParser.Parse(sr.ReadToEnd());

                        // Like Read, this write goes to the root under iLock.
                        JsonValue result = Write(aLri.Path, value);

                        if (result != null)
                        {
                            aRequest.Send(result);
                            return;
                        }
                    }
                }

                aRequest.SendNotFound();
            });
        }

        #endregion

        #region IPropertyManager

        public JsonValue Read(IEnumerable<string> aId)
        {
            lock (iLock)
            {
                return iRoot.Read(aId);
            }
        }

        public JsonValue Write(IEnumerable<string> aId, JsonValue aValue)
        {
            lock (iLock)
            {
                return iRoot.Write(aId, aValue);
            }
        }

        /// <summary>
        /// No lock here because the root's Add takes the same shared lock.
        /// </summary>
        public IPropertyNode Add(string aLabel)
        {
            return iRoot.Add(aLabel);
        }

        public IPropertyValue Add(string aLabel, Func<JsonValue, JsonValue> aHandler)
        {
            return iRoot.Add(aLabel, aHandler);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// The "es" property is removed first, so the root has no children left when it asserts.
        /// </summary>
        public void Dispose()
        {
            iEndpoint.Dispose();
            iRoot.Dispose();
        }

        #endregion
    }

    public static class PropertyManagerExtensions
    {
        public static JsonValue Read(this IPropertyAccessor aReader, string aId)
        {
            // Dotted form, so "me.ep1" becomes ["me","ep1"].
            return aReader.Read(aId.Split('.'));
        }

        public static JsonValue Write(this IPropertyAccessor aReader, string aId, JsonValue aValue)
        {
            return aReader.Write(aId.Split('.'), aValue);
        }

        /// <summary>
        /// Makes a read-only property: a read, which passes null, calls the getter, and any
        /// non-null write returns null.
        /// </summary>
        public static IPropertyValue Add(this IPropertyNode aNode, string aLabel, Func<JsonValue> aHandler)
        {
            return aNode.Add(aLabel, value =>
            {
                if (value == null)
                {
                    return aHandler();
                }
                else
                {
                    return null;
                }
            });
        }
    }

    /// <summary>
    /// Serves an accessor over its own HTTP framework, started in the constructor; unlike
    /// PropertyManager.HandleRequest it uses the full request path as the property id.
    /// </summary>
    public class PropertyServer : IDisposable
    {
        private readonly IPropertyAccessor iPropertyAccessor;
        private readonly IHttpFramework iHttpFramework;

        public PropertyServer(IHttpFrameworkFactory aHttpFrameworkFactory, IPropertyAccessor aPropertyReader)
        {
            iPropertyAccessor = aPropertyReader;
            iHttpFramework = aHttpFrameworkFactory.Create(HandleRequest, 10);
            iHttpFramework.Start();
        }

        public uint Port
        {
            get
            {
                return iHttpFramework.Port;
            }
        }

        private Task HandleRequest(IDictionary<string, object> aEnvironment)
        {
            return Task.Factory.StartNew(() =>
            {
                IHttpRequest request = new HttpRequest(aEnvironment);

                if (request.Method == "GET")
                {
                    JsonValue json = iPropertyAccessor.Read(request.Path);

                    if (json != null)
                    {
                        request.Send(json);
                        return;
                    }
                }
                else if (request.Method == "POST")
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(request.RequestBody))
                    {
                        var value = JsonParser.Parse(sr.ReadToEnd());
                        JsonValue result = iPropertyAccessor.Write(request.Path, value);

                        if (result != null)
                        {
                            request.Send(result);
                            return;
                        }
                    }
                }

                // Also reached for methods other than GET and POST.
                request.SendNotFound();
            });
        }

        /// <summary>
        /// Stops serving; the accessor is not disposed here.
        /// </summary>
        public void Dispose()
        {
            iHttpFramework.Dispose();
        }
    }
}
