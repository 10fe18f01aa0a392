namespace CyreTro.Tidal
{
    /// <summary>
    /// Where a session talks to: the API base of the chosen environment, the image and sign-in bases, and the token the
    /// session's stream URIs and pins name.
    /// </summary>
    public class TidalSessionOptions
    {
        public const string kDefaultBaseUri = "https://api.tidal.example/v1/";
        public const string kStagingBaseUri = "https://api.stage.tidal.example/v1/";
        public const string kDefaultAuthBaseUri = "https://auth.tidal.example/v1/";
        public const string kImageResourcesBaseUri = "https://resources.tidal.example/images";

        public TidalSessionOptions(ETidalApi aApi, string aClientUniqueKey, string aTokenId, bool aTabBasedNavigationStructure)
        {
            BaseUri = aApi == ETidalApi.Staging ? kStagingBaseUri : kDefaultBaseUri;
            ClientUniqueKey = aClientUniqueKey;
            TokenId = aTokenId;
            TabBasedNavigationStructure = aTabBasedNavigationStructure;
        }

        public string BaseUri { get; set; }
        public string ImageResourcesBaseUri { get; } = kImageResourcesBaseUri;
        public string ClientUniqueKey { get; }
        public string TokenId { get; }
        public bool TabBasedNavigationStructure { get; }
    }
}
