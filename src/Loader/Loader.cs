/*
 * Reads a book list XML file and builds an in-memory tree of books and chapters from it. Load
 * takes the list's folder as the base path, then hands each child node to
 * CreateBuchObjectFromXmlNode. That method picks one of three builders by the node's Type: a
 * separate Buch definition file read recursively into numbered chapters, a single HTML file whose
 * headings become a chapter tree, or a keyword index. While Html chapters of definition books are
 * read, their meta keywords are gathered into a shared sorted dictionary, and the keyword builder
 * later turns it into a book, so a keyword book only sees chapters of definition books listed
 * before it. Finally the titles of Html chapters are passed to TitleResolver.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml;
using Dortetia.Theorie.XmlTemplate;

namespace Dortetia.Theorie.Loader
{
    internal class Loader
    {
        /// <summary>
        /// Folder of the book list file, set by Load before any book is built; every Href,
        /// Definition and Source path is combined with it.
        /// </summary>
        string m_basePath = string.Empty;

        /// <summary>
        /// Maps each keyword to the chapters that declare it, ordered by the default string
        /// comparer, so keywords differing only in case are separate keys. AddToKeywordDict fills
        /// it while definition books are read, and CreateBuchFromKeywords reads it; nothing clears
        /// it, so it carries over between Load calls on the same instance.
        /// </summary>
        private readonly SortedDictionary<string, List<KapitelObject>> m_keywordDict = new SortedDictionary<string, List<KapitelObject>>();

        /// <summary>
        /// Scans an HTML file line by line for a keywords meta tag and returns its comma-separated
        /// values, trimmed and with empty entries dropped. A missing or empty path gives an empty
        /// list.
        /// </summary>
        private static IEnumerable<string> GetKeywordList(string a_htmlFile)
        {
            var keywordList = new List<string>();
            // Tokens that must appear in this order within one line, not necessarily adjacent;
            // after the last one the index sits just past the opening quote of the content value,
            // so a tag split over several lines is not matched.
            var keywordSearchSequence = new[] { "<meta", "name", "=", "keywords", "content", "=", "\"" };

            try
            {
                if (!string.IsNullOrEmpty(a_htmlFile) && File.Exists(a_htmlFile))
                {
                    using (StreamReader sr = new StreamReader(a_htmlFile))
                    {
                        while (!sr.EndOfStream)
                        {
                            var fileLine = sr.ReadLine();
                            if (!string.IsNullOrEmpty(fileLine))
                            {
                                var fileLineCopy = fileLine.ToLower();
                                // Each token is searched from the end of the previous one; a break
                                // leaves searchIndex at -1, which skips the keyword step below.
                                var searchIndex = 0;

                                // search subsequence in each line
                                foreach (var subSequence in keywordSearchSequence)
                                {
                                    searchIndex = fileLineCopy.IndexOf(subSequence, searchIndex, StringComparison.InvariantCultureIgnoreCase);
                                    if (searchIndex < 0)
                                        break;
                                    searchIndex += subSequence.Length;
                                }

                                // keywords found
                                if (searchIndex >= 0)
                                {
                                    // Example: for <meta name="keywords" content="Alpha, Beta">
                                    // the index stops at A, the closing quote ends the value, and
                                    // the split gives Alpha and " Beta", trimmed below to Beta.
                                    int endIndex = fileLineCopy.IndexOf("\"", searchIndex, StringComparison.InvariantCultureIgnoreCase);
                                    if (endIndex < 0)
                                        endIndex = fileLineCopy.Length;
                                    
                                    // Cut from the original line so keywords keep their case,
                                    // while positions were found in the lower-cased copy of equal
                                    // length. With no closing quote the rest of the line is kept.
                                    var keywordString = fileLine.Substring(searchIndex, endIndex - searchIndex);
                                    // Matches on several lines all add to the list; the cleanup
                                    // loop below then runs over the whole list after every line,
                                    // walking backwards so RemoveAt does not shift entries still
                                    // to be visited.
                                    keywordList.AddRange(keywordString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                                }

                                // remove empty entries
                                for (int i = keywordList.Count - 1; i >= 0; i--)
                                {
                                    keywordList[i] = keywordList[i].Trim();
                                    if (keywordList[i].Length == 0)
                                        keywordList.RemoveAt(i);
                                }

                                // stop reading at the end of the head section
                                if (fileLineCopy.Contains("</head>"))
                                    break;
                                
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception while opening or reading ends the scan, and the caller still gets
                // the keywords found before it.
                MessageBox.Show(e.ToString());
            }

            return keywordList;
        }

        /// <summary>
        /// Records the chapter under each of its meta keywords, creating the keyword's list on
        /// first use. Because an entry with the same title and source counts as already listed, a
        /// keyword repeated in one file, or the same page referenced twice, adds the chapter only
        /// once per keyword.
        /// </summary>
        private void AddToKeywordDict(KapitelObject a_kapitel)
        {
            // some constraints
            if (a_kapitel.Type != eKapitelType.Html)
            {
                return;
            }

            // GetKeywordList reads the file at Source on every call, so each Html chapter costs
            // one file scan up to its </head> line.
            foreach (var keyword in GetKeywordList(a_kapitel.Source))
            {
                List<KapitelObject> kapitelList;
                if (!m_keywordDict.ContainsKey(keyword))
                {
                    kapitelList = new List<KapitelObject>();
                    m_keywordDict.Add(keyword, kapitelList);
                }
                else
                {
                    kapitelList = m_keywordDict[keyword];
                }

                // already in list?
                var isListed = false;
                foreach (var kapitelObject in kapitelList)
                {
                    // An entry with the same title and source is already listed for this keyword.
                    // Only this keyword is skipped; later keywords of this chapter are still recorded.
                    if (kapitelObject.TitleText == a_kapitel.TitleText && kapitelObject.Source == a_kapitel.Source)
                        isListed = true;
                }

                if (!isListed)
                    kapitelList.Add(a_kapitel);
            }
        }

        /// <summary>
        /// Builds a Keywords book whose top-level chapters are the keywords in sorted order. Each
        /// keyword chapter has an empty number and, as children, a FlatClone of every chapter
        /// recorded under that keyword. Only the Title attribute of the list node is used; the
        /// content depends entirely on what m_keywordDict holds at the time of the call.
        /// </summary>
        private BuchObject CreateBuchFromKeywords(XmlNode a_xmlNode)
        {
            var buch = new BuchObject(eBuchdefinitionType.Keywords);

            var titleAttribute = a_xmlNode.Attributes != null ? a_xmlNode.Attributes["Title"] : null;
            buch.TitleText = titleAttribute != null ? titleAttribute.InnerText : string.Empty;
            
            foreach (var pair in m_keywordDict)
            {
                var keywordKapitel = new KapitelObject
                {
                    KapitelNumber = string.Empty,
                    TitleText     = pair.Key
                };

                foreach (var kapitelObject in pair.Value)
                {
                    keywordKapitel.KapitelList.Add(kapitelObject.FlatClone());
                }

                buch.KapitelList.Add(keywordKapitel);
            }

            return buch;
        }


        /// <summary>
        /// Copies Title, Href and Type from an element into the chapter; a missing Title or Href
        /// becomes an empty string, and Href is then passed to LoaderHelper.CompleteUri with the
        /// base path. A missing Type keeps the chapter's current Type, while a value that is not an
        /// eKapitelType name makes Enum.Parse throw. A null node or one without attributes leaves
        /// the chapter unchanged.
        /// </summary>
        private void ReadAndSetKapitelAttr(XmlNode a_xmlNode, KapitelObject a_kapitel)
        {
            if (a_xmlNode != null && a_xmlNode.Attributes != null)
            {
                var titleAttribute = a_xmlNode.Attributes["Title"];
                a_kapitel.TitleText = titleAttribute != null ? titleAttribute.InnerText : string.Empty;


                var hrefAttribute = a_xmlNode.Attributes["Href"];
                a_kapitel.Source = hrefAttribute != null ? hrefAttribute.InnerText : string.Empty;
                a_kapitel.Source = LoaderHelper.CompleteUri(m_basePath, a_kapitel.Source);

                var typeAttribute = a_xmlNode.Attributes["Type"];
                var chapterType = typeAttribute != null ? typeAttribute.InnerText : string.Empty;
                if (chapterType != string.Empty)
                {
                    a_kapitel.Type = (eKapitelType)Enum.Parse(typeof(eKapitelType), chapterType);
                }
            }
        }

        /// <summary>
        /// Fills only an empty title, taking it from the HTML file via LoaderHelper.GetHtmlTitle,
        /// so a Title attribute in the definition takes precedence.
        /// </summary>
        private void AddHtmlInfos(KapitelObject a_kapitel)
        {
            if (string.IsNullOrEmpty(a_kapitel.TitleText))
            {
                a_kapitel.TitleText = LoaderHelper.GetHtmlTitle(a_kapitel.Source);
            }
        }

        /// <summary>
        /// Builds a chapter and its sub-chapters recursively, numbering each child by appending its
        /// position to the parent number; the second child of 3.1 gets 3.1.2. An Html chapter gets
        /// its title completed before its keywords are recorded, so the keyword index compares and
        /// stores the final title.
        /// </summary>
        private KapitelObject ReadKapitel(XmlNode a_xmlNode, string a_kapitelNumber)
        {
            var kapitelObject = new KapitelObject { KapitelNumber = a_kapitelNumber };
            ReadAndSetKapitelAttr(a_xmlNode, kapitelObject);
            
            if (kapitelObject.Type == eKapitelType.Html)
            {
                AddHtmlInfos(kapitelObject);
                AddToKeywordDict(kapitelObject);
            }

            // do we have sub nodes (sub-chapters)? 
            if (a_xmlNode.HasChildNodes)
            {
                // Numbering starts at 1 and advances for every child node in document order.
                var childNumber = 1;
                foreach (XmlNode xmlKapitel in a_xmlNode.ChildNodes)
                {
                    kapitelObject.KapitelList.Add(ReadKapitel(xmlKapitel, string.Format("{0}.{1}", a_kapitelNumber, childNumber)));
                    childNumber++;
                }
            }

            return kapitelObject;
        }

        /// <summary>
        /// Loads a separate definition file whose root element must be Buch; its attributes set the
        /// book's own title, source and type, and its children become chapters numbered 1, 2, 3 in
        /// invariant culture. A file without a Buch root gives an empty book. Any exception,
        /// including a failed load or an unknown Type name, is shown in a message box and yields
        /// null, which Load skips.
        /// </summary>
        private BuchObject CreateBuchFromXml(string a_buchFilename)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                var buch = new BuchObject(eBuchdefinitionType.Definition);

                xmlDoc.Load(a_buchFilename);

                var xmlBuchNode = xmlDoc.SelectSingleNode("/Buch");
                if (xmlBuchNode != null)
                {
                    ReadAndSetKapitelAttr(xmlBuchNode, buch);

                    if (xmlBuchNode.HasChildNodes)
                    {
                        var childNumber = 1;
                        foreach (XmlNode xmlKapitel in xmlBuchNode.ChildNodes)
                        {
                            buch.KapitelList.Add(ReadKapitel(xmlKapitel, childNumber.ToString(CultureInfo.InvariantCulture)));
                            childNumber++;
                        }
                    }
                }

                return buch;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Combines the node's Definition attribute with the base folder and delegates to the file
        /// overload; as with Path.Combine, a rooted Definition path replaces the base folder. A
        /// node without attributes gives null.
        /// </summary>
        private BuchObject CreateBuchFromXml(XmlNode a_node)
        {
            if (a_node.Attributes != null)
            {
                var definitionAttribute = a_node.Attributes["Definition"];
                var definition          = definitionAttribute != null ? definitionAttribute.InnerText : string.Empty;
                var definitionFilename  = Path.Combine(m_basePath, definition);
                return CreateBuchFromXml(definitionFilename);
            }            

            return null;
        }

        /// <summary>
        /// Turns one HTML file into a chapter tree, reading at most one heading per line in the
        /// form &lt;hN&gt;&lt;a name="anchor"/&gt;Title&lt;/hN&gt;. Each heading becomes a chapter
        /// whose source is the file path plus #anchor. parentKapitel tracks the last chapter added,
        /// and the heading level decides how far to climb back before attaching the next one.
        /// </summary>
        private BuchObject CreateBuchFromHtml(XmlNode a_node)
        {
            // Tokens located in order after the heading tag; after the last one the index sits
            // just behind the equals sign of the anchor name.
            var subSequence = new[] { "<a", "name", "=" };
            // Searched from the anchor start, these move the index just past the first slash and
            // the following >, where the title text begins.
            var continuation = new[] { "/", ">" };
            // Any of these ends the anchor name. The search starts one character after the equals
            // sign, so an opening quote there is not taken as the end.
            var endMarkers = new[] { '"', '/', '>' };

            var buch = new BuchObject(eBuchdefinitionType.StructuredHtml);
            // Root without parent. Because it shares its list with the book, headings attached to
            // it become the book's top-level chapters, and the climb below stops here since its
            // Parent is null.
            var parentKapitel = new KapitelObjectWithParentRef();
            buch.KapitelList = parentKapitel.KapitelList;

            if (a_node.Attributes != null)
            {
                var sourceAttribute = a_node.Attributes["Source"];
                var source = sourceAttribute != null ? sourceAttribute.InnerText : string.Empty;
                var titleAttribute = a_node.Attributes["Title"];
                buch.TitleText = titleAttribute != null ? titleAttribute.InnerText : string.Empty;
                
                source = Path.Combine(m_basePath, source);

                try
                {
                    using (StreamReader sr = new StreamReader(source))
                    {
                        // Level of the most recently added heading; it is 0 before the first one,
                        // so the first heading never climbs.
                        var levelIndex = 0;

                        while (!sr.EndOfStream)
                        {
                            var fileLine = sr.ReadLine();
                            if (fileLine != null)
                            {
                                var fileLineCopy = fileLine.ToLower();
                                // Only the first <h in a line is considered. Tags such as <head>
                                // or <html> also match, but the text after <h does not parse as a
                                // number, so they are skipped.
                                var startIndex = fileLineCopy.IndexOf("<h", 0, StringComparison.Ordinal);
                                int idx = 0;

                                // headline
                                if (startIndex >= 0)
                                {
                                    var headLevel = 0;
                                    startIndex += 2;

                                    idx = fileLineCopy.IndexOfAny(new [] { ' ', '>', '/' }, startIndex);

                                    // The characters between <h and the first space, > or / must
                                    // parse as the level, such as 2 in <h2>.
                                    if (idx >= 0 && int.TryParse(fileLineCopy.Substring(startIndex, idx - startIndex), out headLevel))
                                    {
                                        string anchor, title;
                                        KapitelObjectWithParentRef kapitelObject;

                                        // search subsequence in each line
                                        foreach (var subSeq in subSequence)
                                        {
                                            startIndex = fileLineCopy.IndexOf(subSeq, startIndex, StringComparison.Ordinal);
                                            if (startIndex < 0)
                                                break;
                                            startIndex += subSeq.Length;
                                        }

                                        // Example for <h2><a name="intro"/>Intro</h2>: the index
                                        // stops at 12, behind the equals sign. The end-marker
                                        // search from 13 finds the closing quote at 18, and the
                                        // cut "intro, with its quote trimmed, gives the anchor
                                        // intro.
                                        if (startIndex >= 0 && startIndex < fileLineCopy.Length)
                                        {
                                            idx = fileLineCopy.IndexOfAny(endMarkers, startIndex + 1);
                                            if (idx >= 0)
                                            {
                                                anchor = fileLine.Substring(startIndex, idx - startIndex).Trim(new[] { ' ', '"' });

                                                // startIndex still points at the anchor name, so the
                                                // first slash found may belong to a self-closing a
                                                // tag or to a closing </a>. In the example it is at
                                                // 19 and the next > is at 20, so the title starts at
                                                // 21.
                                                foreach (var cont in continuation)
                                                {
                                                    startIndex = fileLineCopy.IndexOf(cont, startIndex, StringComparison.Ordinal);
                                                    if (startIndex < 0)
                                                        break;
                                                    startIndex += cont.Length;
                                                }

                                                if (startIndex >= 0)
                                                {
                                                    idx = fileLineCopy.IndexOf("</h", startIndex, StringComparison.Ordinal);
                                                    if (idx >= 0)
                                                    {
                                                        // Text up to the closing heading tag, such as Intro
                                                        // in the example. The replacements remove leftover
                                                        // </a and > pieces, so <a name="x"/>Text</a></h2>
                                                        // also yields Text.
                                                        title = fileLine.Substring(startIndex, idx - startIndex);
                                                        title = title.Replace("</a", string.Empty);
                                                        title = title.Replace("</A>", string.Empty);
                                                        title = title.Replace(">", string.Empty);

                                                        kapitelObject = new KapitelObjectWithParentRef
                                                        {
                                                            TitleText = HtmlHelper.ReplaceUmlauteBack(title),
                                                            Source    = string.Format("{0}#{1}", source, anchor)
                                                        };

                                                        // Climbs levelIndex - headLevel + 1 steps. After an
                                                        // h2, an h3 climbs 0 and becomes its child, another
                                                        // h3 climbs 1 and becomes a sibling, and a following
                                                        // h2 climbs 2 back to the root. A negative count,
                                                        // such as for a first heading of level 2, climbs
                                                        // nothing.
                                                        for (int i = 0; i < levelIndex - headLevel + 1; i++)
                                                        {
                                                            if (parentKapitel.Parent != null)
                                                            {
                                                                parentKapitel = parentKapitel.Parent;
                                                            }
                                                        }

                                                        parentKapitel.AddSubKapitel(kapitelObject);
                                                        parentKapitel = kapitelObject;
                                                        levelIndex = headLevel;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A read error keeps the chapters built so far, and the book is still
                    // returned.
                    MessageBox.Show(e.ToString());
                }
            }

            return buch;
        }

        /// <summary>
        /// Chooses the builder from the Type attribute, defaulting to Definition when it is
        /// missing. Nodes without attributes, such as XML comments, give null, and so does a type
        /// the switch has no case for. An unknown Type name makes Enum.Parse throw, and nothing
        /// here catches it, so the exception leaves Load.
        /// </summary>
        private BuchObject CreateBuchObjectFromXmlNode(XmlNode a_xmlNode)
        {
            BuchObject buchObject = null;

            if (a_xmlNode.Attributes != null)
            {
                var typeAttribute = a_xmlNode.Attributes["Type"];
                var buchType = typeAttribute != null ? typeAttribute.InnerText : string.Empty;

                var buchdefinitionType = eBuchdefinitionType.Definition;
                
                if (buchType != string.Empty)
                {
                    buchdefinitionType = (eBuchdefinitionType) Enum.Parse(typeof(eBuchdefinitionType), buchType);
                }

                switch (buchdefinitionType)
                {
                    case eBuchdefinitionType.Definition:
                        buchObject = CreateBuchFromXml(a_xmlNode);
                        break;

                    case eBuchdefinitionType.Keywords:
                        buchObject = CreateBuchFromKeywords(a_xmlNode);
                        break;

                    case eBuchdefinitionType.StructuredHtml:
                        buchObject = CreateBuchFromHtml(a_xmlNode);
                        break;
                }
            }

            return buchObject;
        }

        /// <summary>
        /// Builds the whole book list in document order. That order matters, because a Keywords
        /// book only sees keywords of Definition books placed before it. Load and parse errors of
        /// the list file itself are not caught here.
        /// </summary>
        internal BuecherlisteObject Load(string a_buecherlisteFilename)
        {
            // folder were the buecherliste.xml is located, used as base folder for further definition files
            m_basePath = Path.GetDirectoryName(a_buecherlisteFilename);

            var buecherliste = new BuecherlisteObject();
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(a_buecherlisteFilename);

            var node = xmlDoc.SelectSingleNode("/Buecherliste");

            //Check if the Buecherliste should Hide the Fulltextsearch
            //This is usefull for any Buecher, which are using keywords, so that not the same content Pages are shown twice in searchresult
            if (node != null && node.Attributes != null)
            {
                // Only an attribute named exactly HideFulltextSearch, with a value bool.TryParse
                // accepts such as true or False, changes the flag; otherwise the default is kept.
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    bool hideFulltextSearch;
                    if (attribute.Name == "HideFulltextSearch" && bool.TryParse(attribute.Value, out hideFulltextSearch))
                    {
                        buecherliste.HideFulltextSearch = hideFulltextSearch;
                    }
                }
            }
            
            if (node != null && node.HasChildNodes)
            {
                foreach (XmlNode xmlBuchNode in node.ChildNodes)
                {
                    var buchObject = CreateBuchObjectFromXmlNode(xmlBuchNode);
                    // Null results, from attribute-less nodes or failed definition files, are
                    // dropped, so the list holds only built books.
                    if (null != buchObject)
                    {
                        buecherliste.Buchliste.Add(buchObject);
                    }
                }
            }

            // Runs after all books are built, so the titles registered are the ones already
            // completed from HTML files.
            AddTitlesToCache(buecherliste);

            return buecherliste;
        }

        /// <summary>
        /// Walks only Definition and StructuredHtml books. Keywords books are skipped, because
        /// their entries are made from chapters of Definition books, which are visited here.
        /// </summary>
        private void AddTitlesToCache(BuecherlisteObject a_buecherliste)
        {
            foreach (var buch in a_buecherliste.Buchliste)
            {
                var buchDefinitionType = buch.BuchType;
                if (buchDefinitionType == eBuchdefinitionType.Definition ||
                    buchDefinitionType == eBuchdefinitionType.StructuredHtml)
                {
                    foreach (var kapitel in buch.KapitelList)
                    {
                        AddTitlesToCache(kapitel);
                    }
                }                
            }
        }

        /// <summary>
        /// Depth-first walk that passes the source and title of every Html chapter to
        /// TitleResolver.AddTitle; children are visited whatever the parent's type.
        /// </summary>
        private void AddTitlesToCache(KapitelObject a_kapitel)
        {
            if (a_kapitel.Type == eKapitelType.Html)
                TitleResolver.AddTitle(a_kapitel.Source, a_kapitel.TitleText);

            foreach (var childKapitel in a_kapitel.KapitelList)
            {
                AddTitlesToCache(childKapitel);
            }
        }
    }
}
