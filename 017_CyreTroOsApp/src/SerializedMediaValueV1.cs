/*
 * V1 form of a metadata value, holding the single Value and the Values list copied from an
 * IMediaValue. SerializedMediaDatumV1 calls GetMediaValue when it rebuilds metadata from this
 * shape.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CyreTro.Os.App
{
    internal class SerializedMediaValueV1
    {
        public SerializedMediaValueV1() { }
        
        public SerializedMediaValueV1(IMediaValue aMediaValue)
        {
            Value = aMediaValue.Value;
            Values = aMediaValue.Values;
        }

        public string Value { get; set; }

        public IEnumerable<string> Values { get; set; }

        public IMediaValue GetMediaValue()
        {
            if (Value == null)
                return new MediaValue(Value, false);
            return new MediaValue(Values, null, false);
        }
	}
}
