/*
 * Resolves localised text by finding an Android string resource whose name equals the key, falling
 * back to the supplied comment text when no such resource exists.
 */
using Java.Util;
using CyreTro.Os.App;

namespace bravarex.Language
{
    public class LocalisedTextProvider : ILocalisedTextProvider
    {
        public string Language { get { return Locale.Default.Language; } }

        public string Text(string key, string comment)
        {
            int resourseId = Android.App.Application.Context.Resources.GetIdentifier(key, "string", Android.App.Application.Context.PackageName);
            // GetIdentifier returns 0 when nothing matches, so an unknown key yields the comment
            // unchanged.
            if (resourseId == 0)
            {
                return comment;
            }

            else
            {
                return Android.App.Application.Context.GetString(resourseId);
            }
        }
    }
}
