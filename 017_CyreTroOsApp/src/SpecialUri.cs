/*
 * Builds and recognises internal image addresses that carry a fixed special prefix.
 */
namespace CyreTro.Os.App
{
    public static class SpecialUri
    {
        private const string kSpecialUriBase = "special://";
        private const string kSpecialFolder = "folder";

        public static string SpecialFolderUri => MakeSpecialUri(kSpecialFolder);

        public static bool IsSpecialUri(this string imageUrl)
        {
            return imageUrl.StartsWith(kSpecialUriBase);
        }

        public static bool IsSpecialFolderUri(this string imageUrl)
        {
            return imageUrl == SpecialFolderUri;
        }

        public static string MakeSpecialUri(string aValue)
        {
            return string.Join("/", kSpecialUriBase, aValue);
        }
    }
}
