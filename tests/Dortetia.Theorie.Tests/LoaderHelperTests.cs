/*
 * Checks that CompleteUri resolves relative links against a base folder and keeps web addresses
 * and rooted paths, and that GetHtmlTitle reads a title tag or gives an empty string.
 */
using System.IO;
using Dortetia.Theorie.Loader;
using Xunit;

namespace Dortetia.Theorie.Tests
{
    public class LoaderHelperTests
    {
        [Fact]
        public void CompleteUri_ResolvesRelativeLinksAndKeepsAbsoluteOnes()
        {
            // The base folder need not exist; the path is only combined and normalised.
            var basePath = Path.Combine(Path.GetTempPath(), "Theorie");

            Assert.Equal(Path.Combine(basePath, "Kapitel", "ohm.html"), LoaderHelper.CompleteUri(basePath, Path.Combine("Kapitel", "ohm.html")));
            // ".." is resolved away: Theorie/../ohm.html ends up directly in the temp folder.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "ohm.html"), LoaderHelper.CompleteUri(basePath, Path.Combine("..", "ohm.html")));
            Assert.Equal("http://example.org/ohm.html", LoaderHelper.CompleteUri(basePath, "http://example.org/ohm.html"));
            var rooted = Path.Combine(Path.GetTempPath(), "ohm.html");
            Assert.Equal(rooted, LoaderHelper.CompleteUri(basePath, rooted));
        }

        [Fact]
        public void GetHtmlTitle_ReadsTitleWithUmlautsAndIsEmptyForMissingFile()
        {
            var file = Path.GetTempFileName();
            try
            {
                // The upper-case tag, the surrounding whitespace and the entities test the
                // case-insensitive search, the trim and the umlaut decoding together.
                File.WriteAllText(file, "<html><head>\n<TITLE> Gr&ouml;&szlig;en </TITLE>\n</head><body>x</body></html>");

                Assert.Equal("Größen", LoaderHelper.GetHtmlTitle(file));
                Assert.Equal(string.Empty, LoaderHelper.GetHtmlTitle(file + ".missing"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
