using System.IO;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// A response deserialised into T, with the ETag the server gave (null if none).
    /// </summary>
    public interface IRestResponse<out T> : IRestResponse
    {
        string ETag { get; }
        T Data { get; }
    }

    /// <summary>
    /// A response whose body is left unread; the reader of Body owns the stream.
    /// </summary>
    public interface IRawRestResponse : IRestResponse
    {
        string ETag { get; }
        Stream Body { get; }
    }
}
