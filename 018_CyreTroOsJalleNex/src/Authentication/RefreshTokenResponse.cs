namespace CyreTro.Os.JalleNex.Authentication
{
    using Newtonsoft.Json;

    // The token endpoint's answer to an authorization-code or refresh-token grant.
    public sealed class RefreshTokenResponse
    {
        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }
    }
}
