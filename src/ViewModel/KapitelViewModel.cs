/*
 * Mirrors a tree of chapter objects as view models that a tree view can bind to, raising
 * PropertyChanged when selection or expansion changes. The constructor builds the whole subtree at
 * once, and each child keeps a link to its parent. FindNext and FindPrev use these links, and each
 * chapter's position in its parent's Children list, to step through the chapters in reading order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Dortetia.Theorie.XmlTemplate;

namespace Dortetia.Theorie.ViewModel
{
    public class KapitelViewModel : INotifyPropertyChanged
    {
        private readonly KapitelObject m_kapitel;
        private readonly KapitelViewModel m_parent;
        private readonly List<KapitelViewModel> m_children = new List<KapitelViewModel>();
        /// <summary>
        /// These two flags are plain UI state and are not stored on the chapter object.
        /// </summary>
        private bool m_isSelected;
        private bool m_isExpanded;

        public event PropertyChangedEventHandler PropertyChanged;

        internal KapitelViewModel(KapitelObject a_kapitel, KapitelViewModel a_parent)
        {
            m_kapitel = a_kapitel;
            m_parent = a_parent;

            foreach (var kapitel in a_kapitel.KapitelList)
            {
                // Each child constructs its own children in turn, so the whole subtree exists once
                // the constructor returns.
                m_children.Add(new KapitelViewModel(kapitel, this));
            }
        }

        internal KapitelObject Kapitel
        {
            get { return m_kapitel; }
        }

        public KapitelViewModel Parent
        {
            get { return m_parent; }
        }

        public IList<KapitelViewModel> Children
        {
            get { return m_children; }
        }

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                // Setting the current value again raises no event and does not expand the parents
                // again.
                if (value == m_isSelected)
                    return;

                m_isSelected = value;
                // The parents are expanded so that the tree shows the selected chapter.
                if (value)
                {
                    // The walk stops at the book, the one node built with a null parent, and it
                    // expands the book too.
                    for (var parent = m_parent; parent != null; parent = parent.Parent)
                    {
                        parent.IsExpanded = true;
                    }
                }

                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get { return m_isExpanded; }
            set
            {
                if (value == m_isExpanded)
                    return;

                m_isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// The next chapter in reading order: the first sub-chapter, else the next chapter on this
        /// or a higher level; null at the end of the book.
        /// </summary>
        public KapitelViewModel FindNext()
        {
            if (m_children.Count > 0)
                return m_children[0];

            // For example, if 1.2.3 is the last child of 1.2, the loop moves up to 1.2 and returns
            // 1.3 if it exists. If every ancestor is the last child of its parent, the loop
            // reaches the book and the method returns null.
            for (var kapitel = this; kapitel.Parent != null; kapitel = kapitel.Parent)
            {
                var siblings = kapitel.Parent.Children;
                // IndexOf finds this exact instance because the class does not override Equals.
                var index = siblings.IndexOf(kapitel);
                if (index + 1 < siblings.Count)
                    return siblings[index + 1];
            }

            return null;
        }

        /// <summary>
        /// The previous chapter in reading order: the last chapter within the previous sibling,
        /// else the parent, so the first chapter of a book gives the book.
        /// </summary>
        public KapitelViewModel FindPrev()
        {
            if (m_parent == null)
                return null;

            var index = m_parent.Children.IndexOf(this);
            if (index == 0)
                return m_parent;

            var previous = m_parent.Children[index - 1];
            // For example, if the previous sibling is 2, and its last child 2.2 has a last child
            // 2.2.1, the result is 2.2.1.
            while (previous.Children.Count > 0)
            {
                previous = previous.Children[previous.Children.Count - 1];
            }

            return previous;
        }

        public override string ToString()
        {
            return m_kapitel.TitleText;
        }

        private void OnPropertyChanged(string a_propertyName)
        {
            // The handler is copied first so that a subscriber removed after the null check cannot
            // cause a call on null.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(a_propertyName));
        }
    }
}
