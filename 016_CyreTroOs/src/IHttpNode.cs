using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A node of the HTTP tree: handlers are added under a path segment, and URIs made for paths.
    /// </summary>
    public interface IHttpNode
    {
        Task HandleRequest(IHttpRequest aRequest, ILri aLri);
        string GetUri(IEnumerable<string> aPath);
        Func<IEnumerable<string>, string> Add(string aSegment, Func<IHttpRequest, ILri, Task> aHandler);
        void Remove(string aSegment);
    }
}
