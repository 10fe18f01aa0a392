/*
 * Endpoint contract: posts a JSON value and asynchronously returns the JSON reply, and handles
 * remind-me-later for registrations.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace garviZo
{
    public interface IRegistrationEndpoint
    {
        Task<JsonValue> Post(JsonValue aValue);
        bool RemindMeLater(IEnumerable<ITopologyRegistration> aRegistrations, string aInstallId);
    }
}
