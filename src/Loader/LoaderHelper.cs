using System;
using System.IO;

namespace Dortetia.Theorie.Loader
{
    internal static class LoaderHelper
    {
        /// <summary>
        /// A web address or a rooted path stays as it is; a relative path is resolved against the
        /// base folder into a full path.
        /// </summary>
        public static string CompleteUri(string a_basePath, string a_href)
        {
            if (HtmlHelper.IsWebAddress(a_href) || Path.IsPathRooted(a_href))
                return a_href;

            return Path.GetFullPath(Path.Combine(a_basePath, a_href));
        }

        /// <summary>
        /// The text of the page's title tag with umlaut entities turned back; empty when the file
        /// or the tag is missing.
        /// </summary>
        public static string GetHtmlTitle(string a_htmlFile)
        {
            if (!File.Exists(a_htmlFile))
                return string.Empty;

            var html = File.ReadAllText(a_htmlFile);
            var startIndex = html.IndexOf("<title", StringComparison.OrdinalIgnoreCase);
            if (startIndex >= 0)
                startIndex = html.IndexOf('>', startIndex);
            if (startIndex < 0)
                return string.Empty;

            startIndex++;
            var endIndex = html.IndexOf("</title", startIndex, StringComparison.OrdinalIgnoreCase);
            if (endIndex < 0)
                return string.Empty;

            return HtmlHelper.ReplaceUmlauteBack(html.Substring(startIndex, endIndex - startIndex).Trim());
        }
    }
}
