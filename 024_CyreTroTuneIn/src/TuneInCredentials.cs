using System.Globalization;
using CyreTro.MediaEndpoint.Support;
using Newtonsoft.Json;

namespace CyreTro.TuneIn
{
    /// <summary>
    /// The account a session signs requests with, read from the credentials data the device keeps.
    /// </summary>
    public class TuneInCredentials : IStreamingServiceCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
        [JsonProperty(PropertyName = "partnerId")]
        public string AccessToken { get; set; }
        public string Locale { get; set; } = CultureInfo.CurrentCulture.Name;
        public bool IsAuthenticated { get; set; }
    }
}
