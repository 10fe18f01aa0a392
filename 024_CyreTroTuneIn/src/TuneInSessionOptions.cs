namespace CyreTro.TuneIn
{
    /// <summary>
    /// Where the directory is reached; an empty base URI means the service's own host.
    /// </summary>
    public class TuneInSessionOptions
    {
        public const string kDefaultBaseUri = "http://opml.radiotime.com/";

        public TuneInSessionOptions(string aBaseUri)
        {
            BaseUri = string.IsNullOrEmpty(aBaseUri) ? kDefaultBaseUri : aBaseUri;
        }

        public string BaseUri { get; set; }
    }
}
