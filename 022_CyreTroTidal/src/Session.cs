/*
 * Holds the session id, user id and country code as strings.
 */
namespace CyreTro.Tidal
{
    public class Session
    {
        public string SessionId { get; set; }
        public string UserId { get; set; }
        public string CountryCode { get; set; }
    }
}
