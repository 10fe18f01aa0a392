/*
 * Response and ExactResponse<T> are response envelopes, holding a header and a list of bodies or
 * of T. Their ToString reads Head.Title, so Head must be non-null.
 */
using CyreTro.MediaEndpoint.Support;
using System.Collections.Generic;

namespace CyreTro.TuneIn
{
    class Response : IResponse
    {
        public Head Head { get; set; }
        public List<Body> Body { get; set; }

        public override string ToString()
        {
            return $"Root ({Head.Title})";
        }
    }

    class ExactResponse<T> : IExactResponse<T>
    {
        public Head Head { get; set; }
        public List<T> Body { get; set; }

        public override string ToString()
        {
            return $"Root<{typeof(T)}> ({Head.Title})";
        }
    }
}
