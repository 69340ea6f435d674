/*
 * Finds the HTML chapters whose page text contains a search string, on a thread-pool thread. Start
 * snapshots the root list and the caller's synchronization context. Search walks every chapter of
 * every book in reading order, and PageContains reads each page. Raise hands each hit and the
 * final count back through that context.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Dortetia.Theorie.Loader;
using Dortetia.Theorie.ViewModel;
using Dortetia.Theorie.XmlTemplate;

namespace Dortetia.Theorie.Search
{
    /// <summary>
    /// Searches the pages of all books on a background thread. Its events are raised on the
    /// synchronization context that was current when the search started, or on the search thread
    /// when there was none.
    /// </summary>
    public class SearchWorker
    {
        /// <summary>
        /// Removes everything from a less-than sign to the next greater-than sign, so words inside
        /// tags and attributes never match.
        /// </summary>
        private static readonly Regex TagRegex = new Regex("<[^>]*>");

        private BuecherlisteViewModel m_searchRoot;

        public event EventHandler<NewSearchResultEventArgs> NewSearchResult;
        public event EventHandler<SearchCompletedEventArgs> SearchCompleted;

        public void SetSearchRoot(BuecherlisteViewModel a_searchRoot)
        {
            m_searchRoot = a_searchRoot;
        }

        public void Start(SearchRequest a_request)
        {
            var context = SynchronizationContext.Current;
            // Copied now, so a later SetSearchRoot call does not change a search that is already
            // running.
            var searchRoot = m_searchRoot;
            // Surrounding spaces are dropped: " für " searches for "für".
            var searchText = a_request.SearchText.Trim();
            ThreadPool.QueueUserWorkItem(state => Search(searchRoot, searchText, context));
        }

        private void Search(BuecherlisteViewModel a_searchRoot, string a_searchText, SynchronizationContext a_context)
        {
            var hitCount = 0;
            foreach (var buch in a_searchRoot)
            {
                // Keyword books hold copies of chapters, so their pages are found once more.
                for (var kapitel = buch.FindNext(); kapitel != null; kapitel = kapitel.FindNext())
                {
                    if (kapitel.Kapitel.Type == eKapitelType.Html && PageContains(kapitel.Kapitel.Source, a_searchText))
                    {
                        hitCount++;
                        // The for loop's variable is shared by all iterations and moves on before
                        // the posted action runs, so each hit needs its own copy.
                        var hit = kapitel;
                        Raise(a_context, () => OnNewSearchResult(hit));
                    }
                }
            }

            Raise(a_context, () => OnSearchCompleted(hitCount));
        }

        private static bool PageContains(string a_source, string a_searchText)
        {
            try
            {
                // Tags are stripped before entities are decoded, so "F&Uuml;R" becomes "FÜR" and
                // matches "für" ignoring case. The anchor is cut from the source to get the file.
                var text = HtmlHelper.ReplaceUmlauteBack(TagRegex.Replace(File.ReadAllText(HtmlHelper.GetFilePath(a_source)), string.Empty));
                return text.IndexOf(a_searchText, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch (Exception)
            {
                // A missing or unreadable page is no hit.
                return false;
            }
        }

        private static void Raise(SynchronizationContext a_context, Action a_action)
        {
            if (a_context != null)
                a_context.Post(state => a_action(), null);
            else
                a_action();
        }

        private void OnNewSearchResult(KapitelViewModel a_item)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot leave a null handler to call.
            var handler = NewSearchResult;
            if (handler != null)
                handler(this, new NewSearchResultEventArgs(a_item));
        }

        private void OnSearchCompleted(int a_hitCount)
        {
            var handler = SearchCompleted;
            if (handler != null)
                handler(this, new SearchCompletedEventArgs(a_hitCount));
        }
    }
}
