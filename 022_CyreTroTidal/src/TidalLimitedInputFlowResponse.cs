/*
 * Holds the values from a limited-input sign-in response: the device code, the code the user
 * enters, the verification links, the lifetime and the suggested poll interval. Every property is
 * set once in the constructor and is read-only afterwards.
 */
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    public class TidalLimitedInputFlowResponse : ILimitedInputFlowResponse
    {
        public TidalLimitedInputFlowResponse(string deviceCode, string userAuthCode, string verificationUrl,
            string verificationUrlWithAutoComplete, uint expiresIn, uint suggestedPollFrequency)
        {
            DeviceCode = deviceCode;
            UserAuthCode = userAuthCode;
            VerificationUrl = "https://" + verificationUrlWithAutoComplete; // NOTE: Date format from Tidal response seems incorrect, prepending https:// seems to work with amended format
            VerificationUrlWithAutoComplete = verificationUrlWithAutoComplete;
            ExpiresIn = expiresIn;
            SuggestedPollFrequency = suggestedPollFrequency;
        }

        public string DeviceCode { get; }
        public string UserAuthCode { get; }
        public string VerificationUrl { get; }
        public string VerificationUrlWithAutoComplete { get; }
        public uint ExpiresIn { get; }
        public uint SuggestedPollFrequency { get; }
    }
}
