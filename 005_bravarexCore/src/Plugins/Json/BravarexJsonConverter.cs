/*
 * Adapts the MvvmCross JSON converter and text serializer interfaces to SupportJsonSerialization.
 * Deserializing from a string and serializing both go through that helper. Deserializing from a
 * stream always throws NotSupportedException.
 */
using System;
using System.IO;
using MvvmCross.Base;

namespace bravarex.Core.Plugins.Json
{
    public class BravarexJsonConverter : IMvxJsonConverter, IMvxTextSerializer
    {
        public T DeserializeObject<T>(Stream stream)
        {
            throw new NotSupportedException();
        }

        public T DeserializeObject<T>(string inputText)
        {
            return bravarex.Core.Support.SupportJsonSerialization.Deserialize<T>(inputText);
        }

        public object DeserializeObject(Type type, string inputText)
        {
            return bravarex.Core.Support.SupportJsonSerialization.Deserialize(inputText, type);
        }

        public string SerializeObject(object toSerialise)
        {
            return bravarex.Core.Support.SupportJsonSerialization.Serialize(toSerialise, false);
        }
    }
}
