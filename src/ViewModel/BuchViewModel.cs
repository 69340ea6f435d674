using System;
using System.Collections.Generic;
using Dortetia.Theorie.XmlTemplate;

namespace Dortetia.Theorie.ViewModel
{
    public class BuchViewModel : KapitelViewModel
    {
        internal BuchViewModel(BuchObject a_buch, string a_value)
            : base(a_buch, null)
        {
            Value = a_value;
        }

        public string Value { get; private set; }

        /// <summary>
        /// Every chapter of the book whose source is that path, ignoring case, in reading order.
        /// </summary>
        public List<KapitelViewModel> FindBySource(string a_source)
        {
            var kapitelList = new List<KapitelViewModel>();
            for (var kapitel = FindNext(); kapitel != null; kapitel = kapitel.FindNext())
            {
                if (string.Compare(kapitel.Kapitel.Source, a_source, StringComparison.OrdinalIgnoreCase) == 0)
                    kapitelList.Add(kapitel);
            }

            return kapitelList;
        }

        /// <summary>
        /// The chapter with that number, or null.
        /// </summary>
        public KapitelViewModel FindByKapitelNumber(string a_kapitelNumber)
        {
            for (var kapitel = FindNext(); kapitel != null; kapitel = kapitel.FindNext())
            {
                if (kapitel.Kapitel.KapitelNumber == a_kapitelNumber)
                    return kapitel;
            }

            return null;
        }
    }
}
