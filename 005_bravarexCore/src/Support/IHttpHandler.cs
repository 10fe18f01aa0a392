/*
 * Asynchronously handles one HTTP request, given its environment.
 */
using System.Threading.Tasks;
using CyreTro.Http;

namespace bravarex.Core.Support
{
    public interface IHttpHandler
    {
        Task HandleRequest(IHttpEnvironment httpEnvironment);
    }
}
