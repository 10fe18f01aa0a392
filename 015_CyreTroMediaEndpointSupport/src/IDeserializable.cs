using Newtonsoft.Json;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Defines a generic deserializable entity that is bound to a client instance.
    /// </summary>
    /// <typeparam name="T">The type of object we will take as references and transmit to clients.</typeparam>
    public interface IDeserializable<T>
    {
        /// <summary>
        /// Gets or sets the client object associated with this result.
        /// </summary>
        T Client { get; set; }

        /// <summary>
        /// Performs deserialization on this instance.
        /// </summary>
        /// <param name="aClient">The client instance to use when performing deserialization.</param>
        void Deserialize(T aClient);
    }
}
