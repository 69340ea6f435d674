using System;

namespace Dortetia.Theorie.Loader
{
    internal static class HtmlHelper
    {
        private static readonly string[,] Umlaute =
        {
            { "&auml;", "ä" }, { "&ouml;", "ö" }, { "&uuml;", "ü" },
            { "&Auml;", "Ä" }, { "&Ouml;", "Ö" }, { "&Uuml;", "Ü" },
            { "&szlig;", "ß" },
        };

        /// <summary>
        /// Turns the HTML entities of the German umlauts and of the sharp s back into characters.
        /// </summary>
        public static string ReplaceUmlauteBack(string a_text)
        {
            for (int i = 0; i < Umlaute.GetLength(0); i++)
            {
                a_text = a_text.Replace(Umlaute[i, 0], Umlaute[i, 1]);
            }

            return a_text;
        }

        /// <summary>
        /// Gives the absolute URI the browser is pointed at. A web address stays as it is; a local
        /// path becomes a file URI whose anchor stays its fragment, unless browser compatibility
        /// is set, which drops the anchor so the page opens at its top.
        /// </summary>
        public static string ConvertLinkSource(string a_link, bool a_isBrowserCompatibility)
        {
            Uri uri;
            if (Uri.TryCreate(a_link, UriKind.Absolute, out uri) && !uri.IsFile)
                return a_link;

            var path = a_link;
            var anchor = string.Empty;
            var anchorIndex = a_link.IndexOf('#');
            if (anchorIndex >= 0)
            {
                path = a_link.Substring(0, anchorIndex);
                anchor = a_link.Substring(anchorIndex);
            }

            var fileUri = new Uri(path).AbsoluteUri;
            return a_isBrowserCompatibility ? fileUri : fileUri + anchor;
        }
    }
}
