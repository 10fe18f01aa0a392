/*
 * A contract whose Read method takes a callback that receives an IHttpRx.
 */
using System;

namespace CyreTro.Http
{
    interface IHttpRxParser
    {
        void Read(Action<IHttpRx> aCallback);
    }
}
