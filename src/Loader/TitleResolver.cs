using System;
using System.Collections.Generic;

namespace Dortetia.Theorie.Loader
{
    /// <summary>
    /// The titles of all loaded pages by their source path, for the host to look up.
    /// </summary>
    public static class TitleResolver
    {
        private static readonly Dictionary<string, string> m_titles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static void AddTitle(string a_source, string a_title)
        {
            m_titles[a_source] = a_title;
        }

        /// <summary>
        /// The cached title of the page, or an empty string when it is not known.
        /// </summary>
        public static string GetTitle(string a_source)
        {
            string title;
            return m_titles.TryGetValue(a_source, out title) ? title : string.Empty;
        }
    }
}
