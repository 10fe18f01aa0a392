using CyreTro.MediaEndpoint.Support;

namespace CyreTro.CalmRadio
{
    /// <summary>
    /// The signed-in account: its session token, user and whether its membership is paid.
    /// </summary>
    public class CalmRadioCredentials : IStreamingServiceCredentials
    {
        public bool IsAuthenticated { get; set; }
        public string SessionId { get; set; }
        public string UserId { get; set; }
        public bool IsPaidSubscription { get; set; }
    }
}
