/*
 * Checks the chapter view models built from a small book: walking forward and back in reading
 * order, expanding parents on selection, finding chapters by source and by number, the generated
 * overview page and its links, and how link sources keep or drop their anchor.
 */
using System;
using System.Text.RegularExpressions;
using Dortetia.Theorie.Loader;
using Dortetia.Theorie.ViewModel;
using Dortetia.Theorie.XmlTemplate;
using Xunit;

namespace Dortetia.Theorie.Tests
{
    public class ViewModelTests
    {
        internal static KapitelObject Kapitel(string a_number, string a_source, eKapitelType a_type, params KapitelObject[] a_children)
        {
            // TitleText is "Kapitel" plus the number, which the ToString check below relies on.
            var kapitel = new KapitelObject { KapitelNumber = a_number, TitleText = "Kapitel " + a_number, Source = a_source, Type = a_type };
            kapitel.KapitelList.AddRange(a_children);
            return kapitel;
        }

        // 1 (a), 1.1 (b), 1.2 (overview), 1.2.1 (c), 2 (a again)
        private static BuchViewModel CreateBuch()
        {
            // Chapter 2's source differs from chapter 1's only in case, and 1.2 is an AutoOverview
            // chapter with no source.
            var buch = new BuchObject(eBuchdefinitionType.Definition) { TitleText = "Elektrotechnik" };
            buch.KapitelList.Add(Kapitel("1", "/theorie/a.html", eKapitelType.Html,
                Kapitel("1.1", "/theorie/b.html", eKapitelType.Html),
                Kapitel("1.2", string.Empty, eKapitelType.AutoOverview,
                    Kapitel("1.2.1", "/theorie/c.html", eKapitelType.Html))));
            buch.KapitelList.Add(Kapitel("2", "/theorie/A.html", eKapitelType.Html));
            var buecherliste = new BuecherlisteObject();
            buecherliste.Buchliste.Add(buch);
            // Only one book is added, so index 0 is that book.
            return BuecherlisteViewModel.Create(buecherliste)[0];
        }

        [Fact]
        public void FindNextAndFindPrev_WalkTheBookInReadingOrder()
        {
            var buch = CreateBuch();
            var expected = new[] { "1", "1.1", "1.2", "1.2.1", "2" };

            var kapitel = buch.Children[0];
            foreach (var number in expected)
            {
                Assert.Equal(number, kapitel.Kapitel.KapitelNumber);
                kapitel = kapitel.FindNext();
            }
            Assert.Null(kapitel);

            // Children holds only the top-level chapters, so index 1 is chapter 2, the last in
            // reading order.
            kapitel = buch.Children[1];
            for (int i = expected.Length - 1; i > 0; i--)
            {
                Assert.Equal(expected[i], kapitel.Kapitel.KapitelNumber);
                kapitel = kapitel.FindPrev();
            }
            // After the loop the walk stands on chapter 1, whose predecessor is the book itself
            // rather than null.
            Assert.Same(buch, kapitel.FindPrev());
        }

        [Fact]
        public void IsSelected_ExpandsParents()
        {
            var buch = CreateBuch();
            var kapitel = buch.FindByKapitelNumber("1.2.1");

            kapitel.IsSelected = true;

            // Selecting 1.2.1 expands both 1.2 and 1.
            Assert.True(kapitel.Parent.IsExpanded);
            Assert.True(kapitel.Parent.Parent.IsExpanded);
        }

        [Fact]
        public void FindBySourceAndFindByKapitelNumber()
        {
            var buch = CreateBuch();

            // Both a.html and A.html match the upper-case query, in reading order.
            var found = buch.FindBySource("/theorie/A.HTML");
            Assert.Equal(new[] { "1", "2" }, found.ConvertAll(k => k.Kapitel.KapitelNumber));
            Assert.Equal("Kapitel 1.2", buch.FindByKapitelNumber("1.2").ToString());
            Assert.Null(buch.FindByKapitelNumber("3"));
        }

        [Fact]
        public void OverviewPage_LinksPagesAndLeadsBackToOverviewChapter()
        {
            var buch = CreateBuch();
            // The first child of chapter 1 is 1.1; the ampersand in its title must come out
            // escaped.
            buch.Kapitel.KapitelList[0].KapitelList[0].TitleText = "Strom & Spannung";

            var html = buch.FindByKapitelNumber("1").Kapitel.GetHtmlSource();
            var links = Regex.Matches(html, "href=\"([^\"]*)\"");

            Assert.Contains("Strom &amp; Spannung", html);
            // Expects one link per direct child: 1.1 links its page, while the AutoOverview
            // chapter 1.2 gets a virtual link instead of its child's page.
            Assert.Equal(2, links.Count);
            Assert.Equal("file:///theorie/b.html", links[0].Groups[1].Value);
            // Parsing the virtual link with Uri and turning it back into a string keeps its form,
            // so it is still recognised and resolves to chapter 1.2.
            var link = new Uri(links[1].Groups[1].Value).ToString();
            Assert.True(AutoOverviewHelper.IsVirtualLink(link));
            Assert.False(AutoOverviewHelper.IsVirtualLink(links[0].Groups[1].Value));
            Assert.Equal("1.2", buch.FindByKapitelNumber(AutoOverviewHelper.GetKapitelnumberOfVirtualLink(link)).Kapitel.KapitelNumber);
        }

        [Fact]
        public void ConvertLinkSource_KeepsAnchorUnlessCompatibility()
        {
            Assert.Equal("file:///theorie/buch.html#k2", HtmlHelper.ConvertLinkSource("/theorie/buch.html#k2", false));
            // With compatibility set the anchor is dropped; a web address keeps its anchor either
            // way.
            Assert.Equal("file:///theorie/buch.html", HtmlHelper.ConvertLinkSource("/theorie/buch.html#k2", true));
            Assert.Equal("http://example.org/a.html#k2", HtmlHelper.ConvertLinkSource("http://example.org/a.html#k2", true));
        }
    }
}
