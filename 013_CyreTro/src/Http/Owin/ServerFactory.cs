/*
 * The public entry point: it builds an OwinServer from an application delegate and a property
 * dictionary and returns it as IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Http.Owin
{
    public class ServerFactory
    {
        public static IDisposable Create(Func<IDictionary<string, object>, Task> aApp, IDictionary<string, object> aProperties)
        {
            return new OwinServer(aApp, aProperties);
        }
    }
}
