/*
 * Where a request parameter is placed, including a JSON-encoded request body.
 */
namespace CyreTro.MediaEndpoint.Support
{
    public enum EParameterType
    {
        UrlSegment,
        QueryString,
        RequestBody,
        Header,
        RequestBodyJson
    }
}
