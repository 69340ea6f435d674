/*
 * Holds the text to search for; the worker trims it before searching.
 */
namespace Dortetia.Theorie.Search
{
    public class SearchRequest
    {
        public SearchRequest(string a_searchText)
        {
            SearchText = a_searchText;
        }

        public string SearchText { get; private set; }
    }
}
