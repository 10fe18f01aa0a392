/*
 * Describes a received HTTP request: its request-line parts, headers and body stream, plus Join
 * and Close operations.
 */
using System.Collections.Generic;
using System.IO;
using System;

namespace CyreTro.Http
{
    interface IHttpRx
    {
        string Method { get; }

        string Path { get; }

        string Query { get; }

        string Protocol { get; }

        IDictionary<string, string[]> Headers { get; }

        Stream Stream { get; }

        void Join(Action aCallback);

        void Close();
    }
}
