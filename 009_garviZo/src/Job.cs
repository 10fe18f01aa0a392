/*
 * An immutable description of what the registration flow should act on next: a URL, plus either a
 * banner URL or a flag saying the contact was forced. Job.Empty, with both strings null and the
 * flag false, means there is nothing to do.
 */
namespace garviZo
{
    public class Job
    {
        public static readonly Job Empty = new Job();

        private readonly string iUrl;
        private readonly string iBannerUrl;
        private readonly bool iForcedContact;

        protected Job()
        {
            iUrl = null;
            iBannerUrl = null;
            iForcedContact = false;
        }

        public Job(string aUrl, string aBannerUrl)
        {
            iUrl = aUrl;
            iBannerUrl = aBannerUrl;
            iForcedContact = false;
        }

        /// <summary>
        /// Registration builds this form from a reply's callback URL, passing whether the contact
        /// was forced; the banner stays null.
        /// </summary>
        public Job(string aUrl, bool aForcedContact)
        {
            iUrl = aUrl;
            iBannerUrl = null;
            iForcedContact = aForcedContact;
        }

        public string Url
        {
            get { return iUrl; }
        }

        public string BannerUrl
        {
            get { return iBannerUrl; }
        }

        public bool ForcedContact
        {
            get { return iForcedContact; }
        }

    }
}
