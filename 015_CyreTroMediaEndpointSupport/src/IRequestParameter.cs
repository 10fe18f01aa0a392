/*
 * Describes one request parameter as an identifier, an untyped value and a parameter type.
 */
namespace CyreTro.MediaEndpoint.Support
{
    public interface IRequestParameter
    {
        string Id {get;}
        object Value {get;}
        EParameterType Type {get;}
    }
}
