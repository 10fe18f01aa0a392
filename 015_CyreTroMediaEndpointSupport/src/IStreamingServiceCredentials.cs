namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Credentials or token(s) requires to login to a streaming service.
    /// </summary>
    public interface IStreamingServiceCredentials
    {
        /// <summary>
        /// False means the credentials cannot yet be used for authenticated requests.
        /// </summary>
        bool IsAuthenticated { get; }
    }
}
