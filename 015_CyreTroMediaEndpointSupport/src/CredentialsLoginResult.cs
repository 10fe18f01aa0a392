/*
 * Mutable holder for authentication flag, credential data and returned login string.
 */
namespace CyreTro.MediaEndpoint.Support
{
    public class CredentialsLoginResult : IStreamingServiceCredentials
    {
        public bool IsAuthenticated { get; set; }
        public string Data { get; set; }
        public string LoginResult { get; set; }
    }
}
