/*
 * Builds the observable list of book view models from the loaded book list, one BuchViewModel per
 * book in the same order, each with an empty Value.
 */
using System.Collections.ObjectModel;
using Dortetia.Theorie.XmlTemplate;

namespace Dortetia.Theorie.ViewModel
{
    public class BuecherlisteViewModel : ObservableCollection<BuchViewModel>
    {
        internal static BuecherlisteViewModel Create(BuecherlisteObject a_buecherliste)
        {
            var buecherlisteViewModel = new BuecherlisteViewModel();
            foreach (var buch in a_buecherliste.Buchliste)
            {
                buecherlisteViewModel.Add(new BuchViewModel(buch, string.Empty));
            }

            return buecherlisteViewModel;
        }
    }
}
