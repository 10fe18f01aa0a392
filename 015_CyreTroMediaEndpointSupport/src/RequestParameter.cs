/*
 * An immutable record of one request parameter: its kind, id and value. The value is object
 * because headers store a whole sequence.
 */
namespace CyreTro.MediaEndpoint.Support
{
    internal class RequestParameter : IRequestParameter
    {
        public RequestParameter(EParameterType type, string id, object value)
        {
            Type = type;
            Id = id;
            Value = value;
        }

        public string Id { get; private set; }
        public object Value { get; private set; }
        public EParameterType Type { get; private set; }
    }
}
