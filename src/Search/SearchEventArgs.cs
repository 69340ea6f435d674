/*
 * Event data for a search: each hit carries the chapter view model that matched, and completion
 * carries how many hits were reported.
 */
using System;
using Dortetia.Theorie.ViewModel;

namespace Dortetia.Theorie.Search
{
    public class NewSearchResultEventArgs : EventArgs
    {
        public NewSearchResultEventArgs(KapitelViewModel a_item)
        {
            Item = a_item;
        }

        public KapitelViewModel Item { get; private set; }
    }

    public class SearchCompletedEventArgs : EventArgs
    {
        public SearchCompletedEventArgs(int a_hitCount)
        {
            HitCount = a_hitCount;
        }

        public int HitCount { get; private set; }
    }
}
