/*
 * Converts a book's USFM into XHTML for a scripture view and, when the view has a reverse
 * transform, converts it back again. The forward path tokenizes USFM into a USX XmlDocument and
 * marks invalid style nesting with status attributes. It merges study Bible additions when given a
 * StudyBibleSourceObject, runs the annotator and raises AnnotationsMapped, then applies the view's
 * compiled forward XSLT. The reverse path either returns a StudyBibleSourceObject for study Bible
 * addition projects, or runs the reverse XSLT and normalizes the USFM it produces. Both transforms
 * receive the xslParams built in the constructor, and GetCss assembles the matching stylesheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Paratext.Data;
using Paratext.Data.Languages;
using Paratext.Data.Ruby;
using Paratext.Data.StudyBible;
using Paratext.Data.Themes;
using Paratext.InternalShared.StudyBible;
using PtxUtils;
using PtxUtils.XamarinUtils;
using SIL.Scripture;
using Path = System.IO.Path;

namespace Paratext.InternalShared.ScriptureEditor
{
    public class ViewUsfmXhtmlConverter : UsfmXhtmlConverter
    {
        private readonly string scrTextName;
        private readonly int bookNum;
        private readonly bool rightToLeft;
        private readonly bool vertical;
        private readonly ScrStylesheet scrStylesheet;
        private readonly string[] defaultFonts;
        private readonly string defaultFontFeature;
        private readonly string defaultHtmlLang;
        private readonly int defaultFontSize;
        /// <summary>
        /// Not readonly because AnnotateUsx replaces it with the project's current versification
        /// when that differs.
        /// </summary>
        private ScrVers versification;
        private readonly ScriptureView view;
        /// <summary>
        /// Empty when the view does not allow annotations, so GetCss then adds no annotation CSS
        /// and the Annotator gets no sources.
        /// </summary>
        private readonly List<AnnotationSource> annotationSources;
        private StudyBibleAdditionInserter _sbInserter;
        private ScrText _scrText;

        /// <summary>
        /// This event is triggered after the converter has finished mapping annotations.
        /// </summary>
        public event EventHandler<AnnotationsMappedEventArgs> AnnotationsMapped;

        /// <summary>
        /// Reads every setting from the ScrText. When the language has no cross-reference callers,
        /// a one-character string holding U+2020 is passed instead.
        /// </summary>
        public ViewUsfmXhtmlConverter(ScriptureView view, ScrText scrText, int bookNum, IEnumerable<AnnotationSource> annotationSources, ShowNotes shownotes,
            IEnumerable<Tuple<string, object>> extraParams = null) :
            this(view, annotationSources, shownotes, scrText.Name, bookNum, scrText.ScrStylesheet(bookNum), scrText.Settings.Versification,
            new []{scrText.Language.FontName}, scrText.Language.FontFeatures, scrText.Language.HtmlLang, scrText.Language.FontSize, scrText.Directory,
            scrText.SettingsDirectory, scrText.Language.FootnoteCallers, scrText.Language.CrossReferenceCallers != "" ? scrText.Language.CrossReferenceCallers : '\x2020'.ToString(),
            scrText.RightToLeft, scrText.Settings.Vertical, extraParams)
        {
        }

        /// <summary>
        /// Parameters handed to both the forward and the reverse transform, each under an empty
        /// namespace URI.
        /// </summary>
        protected readonly Dictionary<string, object> xslParams = new Dictionary<string, object>();

        public ViewUsfmXhtmlConverter(ScriptureView view, IEnumerable<AnnotationSource> annotationSources, ShowNotes shownotes,
            string scrTextName, int bookNum, ScrStylesheet scrStylesheet, ScrVers versification, string[] defaultFonts,
            string defaultFontFeature, string defaultHtmlLang, int defaultFontSize, string scrTextDirectory, string settingsDirectory, string footnoteCallers,
            string crossReferenceCallers, bool rightToLeft, bool vertical, IEnumerable<Tuple<string, object>> extraParams = null)
        {
            this.view = view;
            this.versification = versification;
            this.annotationSources = view.Settings.AllowsAnnotations ? annotationSources.ToList() : new List<AnnotationSource>();
            this.scrTextName = scrTextName;
            this.bookNum = bookNum;
            this.rightToLeft = rightToLeft;
            this.vertical = vertical;
            this.scrStylesheet = scrStylesheet;
            this.defaultFonts = defaultFonts;
            this.defaultFontFeature = defaultFontFeature;
            this.defaultHtmlLang = defaultHtmlLang;
            this.defaultFontSize = defaultFontSize;

            xslParams["scrTextDir"] = scrTextDirectory;
            xslParams["scrTextName"] = scrTextName;
            xslParams["settingsDir"] = settingsDirectory;
            xslParams["footnoteCallers"] = footnoteCallers;
            xslParams["crossReferenceCallers"] = crossReferenceCallers;
            // Each flag is true only when every bit of that ShowNotes value is set in shownotes.
            xslParams["showFootnotes"] = (shownotes & ShowNotes.Footnotes) == ShowNotes.Footnotes;
            xslParams["showCrossReferences"] = (shownotes & ShowNotes.CrossReferences) == ShowNotes.CrossReferences;
            xslParams["showExtendedFootnotes"] = (shownotes & ShowNotes.ExtendedFootnotes) == ShowNotes.ExtendedFootnotes;
            xslParams["showExtendedCrossReferences"] = (shownotes & ShowNotes.ExtendedCrossReferences) == ShowNotes.ExtendedCrossReferences;
            
            // Extra parameters are applied last, so an entry whose key matches a built-in one
            // replaces it.
            foreach (Tuple<string, object> param in extraParams ?? Enumerable.Empty<Tuple<string, object>>())
                xslParams[param.Item1] = param.Item2;

            // The project is looked up again by name. The inserter receives ConvertUsfmToUsx as a
            // callback.
            _scrText = ScrTextCollection.Get(scrTextName);
            _sbInserter = new StudyBibleAdditionInserter(_scrText, ConvertUsfmToUsx);
        }

        public string UsfmToXhtml(object usfmObj)
        {
            string originalUsfm = usfmObj.ToString();
            List<UsfmModify> additions = null;
            // For study Bible input, global disconnects are synced and the attachments are merged
            // into the USFM text before tokenizing. They are then added again into the USX after
            // validation. Any other input is converted from its ToString text.
            if (usfmObj is StudyBibleSourceObject)
            {
                _scrText.StudyBibleOperations.SyncCachedGlobalDisconnects(((StudyBibleSourceObject) usfmObj).Additions);
                additions = ((StudyBibleSourceObject) usfmObj).Additions;
                originalUsfm = _sbInserter.AddAttachmentsToUsfm(originalUsfm, additions, bookNum);
            } 
            XmlDocument usx = ConvertUsfmToUsx(originalUsfm);
            // Runs before AddAttachmentsToUsx, so whatever that call puts into the USX gets no
            // style status marks.
            ValidateUsxStyles(usx);
            if (usfmObj is StudyBibleSourceObject)
                _sbInserter.AddAttachmentsToUsx(usx, additions, bookNum);
            // Annotation happens on the USX, and AnnotationsMapped fires before the XSLT runs.
            AnnotateUsx(usx);
            var xhtml = ConvertUsxToXhtml(usx, Canon.BookNumberToId(bookNum));
            // On Android, for the UnformattedPlus view only, escaped <br/> text in the output is
            // turned back into real line-break elements.
            if (Platform.IsAndroid && view.Name == "UnformattedPlus") // #PTXP-3482, giving a chance to format Unformatted for correct display
                xhtml = xhtml.Replace("&lt;br/&gt;", "<br/>");
            return xhtml;
        }

        public string GetCss(double zoom, IEnumerable<string> fontFamilies)
        {
            // Order matters: stylesheet-derived CSS comes first, then the base scripture CSS, then
            // the view's CSS, then each annotation source's CSS. With equal specificity, later
            // rules win.
            var cssBldr = new StringBuilder();
            cssBldr.AppendLine(CSSCreator.CreateCSS(scrStylesheet, defaultFonts, defaultFontFeature, defaultHtmlLang, defaultFontSize, rightToLeft, zoom, vertical, fontFamilies, true));
            cssBldr.AppendLine(ScriptureView.ScriptureBaseCSS);
            cssBldr.AppendLine(view.Css);
            foreach (AnnotationSource annotationSource in annotationSources)
            {
                string css = annotationSource.GetCss(zoom);
                // Theme tokens are replaced only when a current theme exists; otherwise the
                // source's CSS is used as is.
                css = Theme.Current?.ReplaceTokens(css, true) ?? css;
                cssBldr.AppendLine(css);
            }
            return cssBldr.ToString();
        }

        public object XhtmlToUsfm(string xhtml, object existingUsfm)
        {
            // For study Bible addition projects the XHTML is ignored. With no existing value, the
            // result is the inserter's original USFM plus all additions whose attachment belongs
            // to the inserter's book. Otherwise existingUsfm is returned unchanged.
            if (_scrText.Settings.IsStudyBibleAdditions)
            {
                if (existingUsfm == null)
                {
                    // Return an object that describes the outcome of applying the reverse transformation to the original
                    // USFM text.
                    var additions = _scrText.StudyBibleOperations.AllAdditions.Where(x => x.Attachment.GetBookId() == _sbInserter.BookNum).ToList();
                    return new StudyBibleSourceObject(_sbInserter.OriginalUsfm, additions);
                }
                else
                    return existingUsfm;
            }
            
            // Returns null when the view has no reverse transform, the same condition under which
            // Reversible is false.
            if (view.CompiledXslReverse == null)
                return null;

            var argList = new XsltArgumentList();
            argList.AddExtensionObject("urn:extensions", new XsltExtensions());
            // A new UsfmXsltExtensions is created for each transform, so its current-verse state
            // starts at "0" on every run.
            argList.AddExtensionObject("urn:usfmextensions", new UsfmXsltExtensions(ScrStylesheet));

            foreach (var param in xslParams.Keys)
                argList.AddParam(param, "", xslParams[param]);

            var strBldr = new StringWriter();
            view.CompiledXslReverse.Transform(XmlReader.Create(new StringReader(xhtml)), argList, strBldr);

            // Non-breaking spaces become plain spaces and U+FEFF characters are removed before
            // normalization.
            var updatedUsfm = UsfmHtmlUtilities.PostprocessUsfm(strBldr.GetStringBuilder().ToString());

            return UsfmToken.NormalizeUsfm(ScrStylesheet, updatedUsfm, view.Settings.PreserveWhitespace, rightToLeft, _scrText);
        }

        public virtual bool Reversible
        {
            get
            {
                return view.CompiledXslReverse != null;
            }
        }

        public ScrStylesheet ScrStylesheet
        {
            get
            {
                return scrStylesheet;
            }
        }


        protected virtual XmlDocument ConvertUsfmToUsx(string usfm)
        {
            // A null usfm is tokenized as an empty string.
            List<UsfmToken> tokens = UsfmToken.Tokenize(ScrStylesheet, usfm ?? string.Empty, view.Settings.PreserveWhitespace);
            // The ruby gloss file is ensured only when the project supports ruby glossing and at
            // least one character token uses the rb marker.
            if (_scrText.SupportsRubyGlossing)
            {
                bool hasRb = tokens.Any(t => t.Type == UsfmTokenType.Character && t.Marker == "rb");
                if (hasRb)
                    RubyGlossing.EnsureFileExists(ScrTextCollection.Get(scrTextName));
            }
            var xmlDocument = new XmlDocument();
            var nav = xmlDocument.CreateNavigator();
            using (var writer = nav.AppendChild())
            {
                UsfmToUsx.ConvertToXmlWriter(ScrStylesheet, tokens, writer, false, null);
                writer.Flush();
            }
            return xmlDocument;
        }

        /// <summary>
        /// This method loops through the elements in the USX file and validates the nesting of the
        /// start styles of different types of elements per the rules in the stylesheet.
        /// </summary>
        /// <param name="xmlDocument">The xml document.</param>
        private void ValidateUsxStyles(XmlDocument xmlDocument)
        {
            // The same stack is passed to every paragraph-level check, in document order.
            List<ScrTag> stack = new List<ScrTag>();

            // ReSharper disable AssignNullToNotNullAttribute
            XPathNodeIterator iterator = xmlDocument.CreateNavigator().Select("//para | //book | //chapter");
            while (iterator.MoveNext())
            {
                if (!TagValidator.IsParagraphTagValid(stack, scrStylesheet.GetTag(iterator.Current.GetAttribute("style", "")), true))
                    InsertStyleStatus(iterator.Current, "invalid");
            }

            // For character-level items, the enclosing note, or else the enclosing para, must have
            // a style listed in the item's OccursUnderList. An empty list means any parent is
            // accepted.
            iterator = xmlDocument.CreateNavigator().Select("//char | //verse | //link | //figure");
            while (iterator.MoveNext())
            {
                XPathNavigator parentParaNav;
                XPathNavigator parentNoteNav = iterator.Current.SelectSingleNode("ancestor::note[1]");
                if (parentNoteNav != null)
                {
                    parentParaNav = parentNoteNav;
                    // unless there is an xq between the item and its note
                    var parentNode = iterator.Current.SelectSingleNode("ancestor::*[1]");
                    bool xqFound = false;
                    // Walks up the ancestors until the note is reached. If an xq element sits in
                    // between, the item is skipped entirely.
                    while (parentNode != null && parentNode.Name != "note")
                    {
                        if (parentNode.GetAttribute("style", "") == "xq")
                        {
                            xqFound = true;
                            break;
                        }
                        parentNode = parentNode.SelectSingleNode("ancestor::*[1]");
                    }
                    if (xqFound)
                        continue; // on to the next item
                }
                else
                    parentParaNav = iterator.Current.SelectSingleNode("ancestor::para[1]");

                // Items with neither a note nor a para ancestor are not checked.
                if (parentParaNav != null)
                {
                    List<string> styleList = scrStylesheet.GetTag(iterator.Current.GetAttribute("style", "")).OccursUnderList;
                    if (styleList.Count > 0 && !styleList.Contains(parentParaNav.GetAttribute("style", "")))
                        InsertStyleStatus(iterator.Current, "invalid");
                }
            }
            // ReSharper restore AssignNullToNotNullAttribute
        }

        private static void InsertStyleStatus(XPathNavigator node, string status)
        {
            XPathNavigator current = node.CreateNavigator();
            // GetAttribute returns empty when the attribute is missing, so an existing status is
            // kept and only the first status is written.
            if (current.GetAttribute("status", "") == "")
                current.CreateAttribute("", "status", "", status);
        }

        protected void AnnotateUsx(XmlDocument xmlDocument, bool singleVerse = false)
        {
            // Use the project's up-to-date versification if it has changed.
            if (_scrText != null && _scrText.Settings.Versification != versification)
                versification = _scrText.Settings.Versification;

            // With singleVerse, both flags limit the annotator's matching work.
            Annotator annotator = new Annotator(annotationSources, _scrText, bookNum, versification)
            {
                // some callers will only do one verse, so we can avoid mapping all the others and the regular expressions
                // that take more time.
                SameVerseOnly = singleVerse,
                FragementMatchOnly = singleVerse
            };

            Dictionary<string, Annotation> annotationMap = annotator.AnnotateUsx(xmlDocument.CreateNavigator());

            // Subscribers receive the map the annotator returned for this document.
            if (AnnotationsMapped != null)
                AnnotationsMapped(this, new AnnotationsMappedEventArgs(annotationMap)); 
        }

        private string ConvertUsxToXhtml(XmlDocument usx, string book)
        {
            var argList = new XsltArgumentList();
            argList.AddExtensionObject("urn:extensions", new XsltExtensions());
            argList.AddExtensionObject("urn:usfmextensions", new UsfmXsltExtensions(ScrStylesheet));
            
            foreach (var param in xslParams.Keys)
                argList.AddParam(param, "", xslParams[param]);
            // The book ID is added as an extra parameter that the reverse path does not pass.
            argList.AddParam("book", "", book);

            var sb = new StringBuilder();
            var writer = XmlWriter.Create(sb, view.CompiledXslForward.OutputSettings);
            view.CompiledXslForward.Transform(XmlReader.Create(new StringReader(usx.OuterXml)), argList, writer, view.XmlResolver);
            writer.Flush();
            string output = sb.ToString();
            int oldLength;

            // Merges adjacent usfm comments. Example: "<!--usfm:a--><!--usfm:b--><!--usfm:c-->"
            // becomes "<!--usfm:ab--><!--usfm:c-->" after one pass, because each match consumes
            // the next comment's opening. The second pass gives "<!--usfm:abc-->", and the third
            // pass changes nothing, which ends the loop. Comments whose text contains a hyphen are
            // never merged.
            do
            {
                oldLength = output.Length;
                output = commentRemoverRegex.Replace(output, "<!--usfm:$1");
            } while (oldLength != output.Length);

            return output;
        }

        /// <summary>
        /// Static and compiled, so every conversion reuses the same pattern instance.
        /// </summary>
        private static readonly Regex commentRemoverRegex = new Regex(@"<!--usfm:([^-]+)--><!--usfm:",
                                                                      RegexOptions.Compiled);
    }
}
