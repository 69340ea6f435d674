/*
 * Models a book list and its chapter trees, and renders one chapter's direct sub-chapters as a
 * simple HTML overview page. Chapters nest through KapitelList; the parent-ref subclass also links
 * each child back to its parent when added through AddSubKapitel. A book is a chapter that also
 * carries a definition type.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using Dortetia.Theorie.Loader;

namespace Dortetia.Theorie.XmlTemplate
{
    public enum eBuchdefinitionType
    {
        Definition,
        Keywords,
        StructuredHtml,
    }

    internal enum eKapitelType
    {
        /// <summary>
        /// A chapter entry is an HTML page (the default), a link, or an automatically built overview.
        /// </summary>
        Html,
        Link,
        AutoOverview,
    }

    internal class KapitelObject
    {
        public KapitelObject()
        {
            // Members start as empty strings and an empty list, so a fresh object renders a page
            // with an empty title and no entries.
            KapitelNumber = string.Empty;
            TitleText = string.Empty;
            Source = string.Empty;
            KapitelList = new List<KapitelObject>();
        }

        public string KapitelNumber { get; set; }
        public string TitleText { get; set; }
        public string Source { get; set; }
        public eKapitelType Type { get; set; }
        public List<KapitelObject> KapitelList { get; set; }

        /// <summary>
        /// A copy of this chapter without its sub-chapters.
        /// </summary>
        public KapitelObject FlatClone()
        {
            // The clone gets its own new empty KapitelList from the constructor, so adding
            // sub-chapters to the copy leaves the original's list untouched.
            return new KapitelObject { KapitelNumber = KapitelNumber, TitleText = TitleText, Source = Source, Type = Type };
        }

        /// <summary>
        /// The overview page of this chapter: its title and a link for each sub-chapter. An
        /// AutoOverview sub-chapter is reached by a virtual link naming its chapter number.
        /// </summary>
        public string GetHtmlSource()
        {
            var html = new StringBuilder();
            // Encoded once and reused for both the title and the h1 through the shared {0}
            // placeholder.
            var title = WebUtility.HtmlEncode(TitleText);
            html.AppendFormat("<html><head><title>{0}</title></head><body><h1>{0}</h1><ul>", title);

            foreach (var kapitel in KapitelList)
            {
                // AutoOverview children are linked by chapter number; all others by their
                // converted Source path.
                var link = kapitel.Type == eKapitelType.AutoOverview
                    ? AutoOverviewHelper.GetVirtualLink(kapitel.KapitelNumber)
                    : HtmlHelper.ConvertLinkSource(kapitel.Source, TheorieSettings.IsBrowserCompatibility);
                // The link is encoded as well, so an ampersand in a URL becomes &amp; inside the
                // href attribute.
                html.AppendFormat("<li><a href=\"{0}\">{1}</a></li>", WebUtility.HtmlEncode(link), WebUtility.HtmlEncode(kapitel.TitleText));
            }

            html.Append("</ul></body></html>");
            return html.ToString();
        }
    }

    internal class KapitelObjectWithParentRef : KapitelObject
    {
        public KapitelObjectWithParentRef Parent { get; set; }

        public void AddSubKapitel(KapitelObjectWithParentRef a_kapitel)
        {
            KapitelList.Add(a_kapitel);
            // Adding straight to KapitelList would leave the child's Parent unchanged; this method
            // sets it.
            a_kapitel.Parent = this;
        }
    }

    internal class BuchObject : KapitelObject
    {
        public BuchObject(eBuchdefinitionType a_buchType)
        {
            // Only the constructor sets the type; the setter is private.
            BuchType = a_buchType;
        }

        public eBuchdefinitionType BuchType { get; private set; }
    }

    internal class BuecherlisteObject
    {
        public BuecherlisteObject()
        {
            Buchliste = new List<BuchObject>();
        }

        public bool HideFulltextSearch { get; set; }
        public List<BuchObject> Buchliste { get; private set; }
    }
}
