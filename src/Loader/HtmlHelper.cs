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
            if (IsWebAddress(a_link))
                return a_link;

            var path = GetFilePath(a_link);
            var fileUri = new Uri(path).AbsoluteUri;
            return a_isBrowserCompatibility ? fileUri : fileUri + a_link.Substring(path.Length);
        }

        /// <summary>
        /// True for an absolute address that is not a local file.
        /// </summary>
        public static bool IsWebAddress(string a_link)
        {
            Uri uri;
            return Uri.TryCreate(a_link, UriKind.Absolute, out uri) && !uri.IsFile;
        }

        /// <summary>
        /// The page file of a local link, without its anchor.
        /// </summary>
        public static string GetFilePath(string a_link)
        {
            var anchorIndex = a_link.IndexOf('#');
            return anchorIndex >= 0 ? a_link.Substring(0, anchorIndex) : a_link;
        }
    }
}
