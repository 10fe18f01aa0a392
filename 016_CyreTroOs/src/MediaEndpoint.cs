/*
 * Publishes each registered media endpoint as a read-only JSON property and routes HTTP requests
 * and event ids to it. MediaEndpointManager owns a "me" property node, one event session and a
 * table of handlers keyed by endpoint id. RegisterMediaEndpoint creates a MediaEndpointHandler,
 * which watches the endpoint's Enabled and Name values, adds its property while enabled and
 * rebuilds the JSON on name changes. Requests whose first segment matches an id go to that
 * endpoint on a new task. A handler's Dispose removes it from the table, and the manager expects
 * all handlers gone before its own Dispose.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Os
{
    public class MediaEndpointHandler : IMediaEndpointRegistration, IEventMonitor, IDisposable
    {
        private readonly MediaEndpointManager iManager;
        private readonly IMediaEndpointInfo iMediaEndpointInfo;
        private readonly IMediaEndpoint iMediaEndpoint;
        private readonly DateTime iStarted;
        private readonly IEnumerable<string> iPath;
        private readonly IDisposable iNameWatcher;
        private readonly IDisposable iEnabledWatcher;
        /// <summary>
        /// Latest JSON snapshot; assigned only inside iPropertyValue.Update, so the swap and the
        /// sequence bump happen together under the property lock.
        /// </summary>
        private JsonValue iJson;
        /// <summary>
        /// Non-null only while the endpoint is enabled and this handler is not disposed.
        /// </summary>
        private IPropertyValue iPropertyValue;
        /// <summary>
        /// Set first in Dispose so watcher callbacks arriving afterwards do nothing.
        /// </summary>
        private bool iDisposed;

        public MediaEndpointHandler(MediaEndpointManager aManager, IMediaEndpointInfo aMediaEndpointInfo, IMediaEndpoint aMediaEndpoint, meldaTo.ILog aLog)
        {
            iManager = aManager;
            iMediaEndpointInfo = aMediaEndpointInfo;
            iMediaEndpoint = aMediaEndpoint;
            iStarted = DateTime.UtcNow;
            // The "/me/<id>" path matches the manager's kSegment and is reported in the JSON Path
            // field and by the Path property.
            iPath = new string[] { "me", iMediaEndpoint.Id };

            // On enable the property is added under the manager's "me" node through the
            // Func<JsonValue> Add extension, so it answers reads but rejects writes; on disable it
            // is removed, which raises a structure event on that node.
            iEnabledWatcher = aMediaEndpoint.Enabled.CreateWatcher(enabled =>
            {
                if (iDisposed)
                {
                    return;
                }

                if (enabled)
                {
                    iPropertyValue = iManager.Node.Add(iMediaEndpoint.Id, HandlePropertyRequest);

                    Update(aMediaEndpoint.Name.Value);
                }
                else
                {
                    if (iPropertyValue != null)
                    {
                        iPropertyValue.Dispose();
                        iPropertyValue = null;
                    }
                }
            });

            iNameWatcher = aMediaEndpoint.Name.CreateWatcher(name =>
            {
                if (iDisposed)
                {
                    return;
                }

                // Name changes are ignored while disabled because no property exists; the next
                // enable rebuilds the JSON anyway.
                if (aMediaEndpoint.Enabled.Value)
                {
                    Update(name);
                }
            });
        }

        private void Update(string aName)
        {
            Do.Assert(iPropertyValue != null);

            // Builds a whole new object each time instead of patching the old one, so a reader
            // gets either the previous or the new snapshot.
            JsonObject json = new JsonObject();
            json.Add("Name", iMediaEndpoint.Name.Value);
            json.Add("Type", iMediaEndpoint.Type);
            json.Add("Info", iMediaEndpoint.Info);
            json.Add("Url", iMediaEndpoint.Url);
            json.Add("Artwork", iMediaEndpoint.Artwork);
            json.Add("ManufacturerName", iMediaEndpointInfo.ManufacturerName);
            json.Add("ManufacturerInfo", iMediaEndpointInfo.ManufacturerInfo);
            json.Add("ManufacturerUrl", iMediaEndpointInfo.ManufacturerUrl);
            json.Add("ManufacturerArtwork", iMediaEndpointInfo.ManufacturerArtwork);
            json.Add("ModelName", iMediaEndpointInfo.ModelName);
            json.Add("ModelInfo", iMediaEndpointInfo.ModelInfo);
            json.Add("ModelUrl", iMediaEndpointInfo.ModelUrl);
            json.Add("ModelArtwork", iMediaEndpointInfo.ModelArtwork);
            json.Add("Attributes", new JsonArray(iMediaEndpoint.Attributes.Select(a => new JsonString(a))));
            // The "r" format gives the RFC1123 form, for example "Mon, 01 Jan 2024 00:00:00 GMT".
            // The value is UTC, labelled as GMT.
            json.Add("Started", iStarted.ToString("r"));
            json.Add("Path", "/" + string.Join("/", iPath));
            json.Add("Version", 1L);

            // The swap runs under the shared property lock, then this property's sequence is
            // bumped, scheduling an event whose id ends in "me.<id>".
            iPropertyValue.Update(() => iJson = json);
        }

        private JsonValue HandlePropertyRequest()
        {
            return iJson;
        }

        #region IMediaEndpointRegistration

        public string Id
        {
            get
            {
                return iMediaEndpoint.Id;
            }
        }

        public void HandleRequest(IHttpRequest aRequest, ILri aLri)
        {
            iMediaEndpoint.HandleRequest(aRequest, aLri);
        }

        public IEnumerable<string> Path
        {
            get
            {
                return iPath;
            }
        }

        #endregion

        #region IEventSession

        /// <summary>
        /// Ids are qualified by endpoint id here and by "me" in the manager, so aId "vol" on
        /// endpoint "ep1" becomes session key "me.ep1.vol".
        /// </summary>
        public void Update(string aId, uint aSequence)
        {
            iManager.Update(iMediaEndpoint.Id + "." + aId, aSequence);
        }

        #endregion

        #region IEventMonitor

        public void Add(string aId, Action<string, int> aHandler)
        {
            iManager.Add(iMediaEndpoint.Id + "." + aId, aHandler);
        }

        public void Remove(string aId)
        {
            iManager.Remove(iMediaEndpoint.Id + "." + aId);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Order matters: the flag stops late callbacks, the watchers are released, the property is
        /// removed, and only then does the manager forget this handler.
        /// </summary>
        public void Dispose()
        {
            iDisposed = true;

            iNameWatcher.Dispose();
            iEnabledWatcher.Dispose();

            if (iPropertyValue != null)
            {
                iPropertyValue.Dispose();
                iPropertyValue = null;
            }

            iManager.Destroy(this);
        }

        #endregion
    }

    /// <summary>
    /// Owns the "me" property node, an event session for endpoint events, and the id-to-handler
    /// table guarded by locking on iHandlers.
    /// </summary>
    public class MediaEndpointManager : IEventMonitor, IDisposable
    {
        public const string kSegment = "me";
        private readonly IEventManager iEventManager;
        private readonly IEventMonitor iEventMonitor;
        private readonly IPropertyNode iPropertyNode;
        private IEventSession iEventSession;
        private readonly Dictionary<string, MediaEndpointHandler> iHandlers;
        private readonly meldaTo.ILog iLog;

        public MediaEndpointManager(IEventManager aEventManager, IEventMonitor aEventMonitor, IPropertyNode aPropertyNode, meldaTo.ILog aLog)
        {
            iLog = aLog;
            iEventManager = aEventManager;
            iEventMonitor = aEventMonitor;
            iPropertyNode = aPropertyNode.Add(kSegment);

            // The session is created through Execute and later set through Schedule, so every
            // session call goes through the event manager.
            iEventManager.Execute(() =>
            {
                iEventSession = iEventManager.Create();
            });

            iHandlers = new Dictionary<string, MediaEndpointHandler>();
        }

        internal IPropertyNode Node
        {
            get
            {
                return iPropertyNode;
            }
        }

        internal void Update(string aId, uint aSequence)
        {
            iEventManager.Schedule(() =>
            {
                iEventSession.Set(kSegment + "." + aId, aSequence);
            });
        }

        internal void Destroy(MediaEndpointHandler aHandler)
        {
            lock (iHandlers)
            {
                iHandlers.Remove(aHandler.Id);
            }
        }

        public IMediaEndpointRegistration RegisterMediaEndpoint(IMediaEndpointInfo aMediaEndpointInfo, IMediaEndpoint aMediaEndpoint)
        {
            lock (iHandlers)
            {
                MediaEndpointHandler mediaEndpoint = new MediaEndpointHandler(this, aMediaEndpointInfo, aMediaEndpoint, iLog);
                // Registering a second endpoint with an existing id makes Dictionary.Add throw.
                iHandlers.Add(mediaEndpoint.Id, mediaEndpoint);
                return mediaEndpoint;
            }
        }

        #region IHttpMux

        /// <summary>
        /// Example: for LRI segments ["ep1","x"], handler "ep1" is found and its endpoint gets
        /// aLri.Pop() on a new task. An empty LRI or unknown id returns null instead of a Task, so
        /// callers must check for null.
        /// </summary>
        public Task HandleRequest(IHttpRequest aRequest, ILri aLri)
        {
            if (aLri.Any())
            {
                string id = aLri.First();

                lock (iHandlers)
                {
                    MediaEndpointHandler handler;

                    if (iHandlers.TryGetValue(id, out handler))
                    {
                        return Task.Factory.StartNew(() =>
                        {
                            handler.HandleRequest(aRequest, aLri.Pop());
                        });
                    }
                }
            }

            return null;
        }

        #endregion

        #region IEventMonitor

        public void Add(string aId, Action<string, int> aHandler)
        {
            iEventMonitor.Add(kSegment + "." + aId, aHandler);
        }

        public void Remove(string aId)
        {
            iEventMonitor.Remove(kSegment + "." + aId);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Every handler must be disposed first, since each handler's Dispose removes it from
            // iHandlers.
            Do.Assert(iHandlers.Count == 0);

            iEventManager.Execute(() =>
            {
                iEventSession.Dispose();
            });

            iPropertyNode.Dispose();
        }

        #endregion
    }
}
