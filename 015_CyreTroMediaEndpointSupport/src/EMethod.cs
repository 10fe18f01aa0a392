/*
 * HTTP request verbs that an endpoint call can use.
 */
namespace CyreTro.MediaEndpoint.Support
{
    public enum EMethod
    {
        GET,
        POST,
        PUT,
        DELETE,
        PATCH
    }
}
