using System;

using CyreTro.Os.App;
using CyreTro.Os.Support;

namespace CyreTro.Os
{
    /// <summary>
    /// Exposes the system update setting under the "um" node as the "system" property.
    /// </summary>
    public class UpdateManager : IDisposable
    {
        private readonly ISupport iHandler;
        private readonly IPropertyNode iPropertyNode;
        private readonly IPropertyValue iPropertyNodeSystem;

        public UpdateManager(ISupport aHandler, IPropertyNode aPropertyNode)
        {
            iHandler = aHandler;
            iPropertyNode = aPropertyNode.Add("um");
            iPropertyNodeSystem = iPropertyNode.Add("system", HandleSystemUpdate);
        }

        // Input *aValue* will be null when Source is being polled. At such times, the return
        // result contains the informational message. When input *aValue* is not null,
        // kick off update and return an acknowledgement for display in the sender's UI somewhere.
        private JsonValue HandleSystemUpdate(JsonValue aValue)
        {
            // A null value means the property is being read, so it returns the info; any non-null
            // value, whatever it holds, starts an update.
            return (aValue == null)
                ? iHandler.SystemUpdateInfo()
                : iHandler.SystemUpdate();
        }

        /// <summary>
        /// Releases the property before its parent node.
        /// </summary>
        public void Dispose()
        {
            iPropertyNodeSystem.Dispose();
            iPropertyNodeSystem.Dispose();
            iPropertyNode.Dispose();
        }
    }
}
