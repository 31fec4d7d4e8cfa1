using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using Paratext.Data;
using Paratext.Data.Languages;
using Paratext.Data.Ruby;
using Paratext.Data.Users;
using Paratext.InternalShared.Properties;
using Paratext.InternalShared.Utils;
using Paratext.LexicalContracts;
using PtxUtils;
using PtxUtils.XamarinUtils;
using SIL.Scripture;
using Enum = PtxUtils.Enum;

namespace Paratext.InternalShared.ScriptureEditor
{
    /// <summary>
    /// UsfmXsltExtensions is a collection of utility functions that are called from within XSLT transforms.
    /// </summary>
    /// <remarks>Functions that will be called from XSL must be public and either static or not within
    /// a class registered as an XSLT object. Static methods will not have access to the XSLT context.
    /// public non-static methods will cache the XSLT context as it is passed in, and hence should not be
    /// called before the context in which the transform will be run is known, nor should they be mixed with
    /// static calls to the same methods.
    /// The method name used in the XSLT will be the .Net method name with the first letter lower cased.
    /// Parameters will be matched by arity and type, so adding a new method must be more specific than any
    /// existing method to have any effect.
    /// While publicly exposed methods look as if they are being dynamically called, because there are public and
    /// private methods it is virtually impossible to find all usages without either actually calling them, or doing
    /// a case-sensitive global string search. Also, code is likely to be optimised away by the compiler if they
    /// think it is not being used, so use the [PreserveAttribute] to tell them not to, and never delete such functions
    /// unless you are actually sure they refer to unused functionality.</remarks>
    public class UsfmXsltExtensions
    {
        /// <summary>
        /// Settable so callers can supply their own id source. GetLinkHref uses it only when no
        /// guid is passed in.
        /// </summary>
        public static Func<string> CreateGuid = () => Guid.NewGuid().ToString();

        private readonly ScrStylesheet scrStylesheet;
        /// <summary>
        /// Holds the last non-blank verse given to CurrentVerse; it is "0" until one is seen.
        /// </summary>
        private string _currentVerse = "0";

        public UsfmXsltExtensions(ScrStylesheet scrStylesheet)
        {
            this.scrStylesheet = scrStylesheet;
        }

        #region Ruby

        [PreserveAttribute]
        public static string AddRubyMarkup(string scrTextName, string text, string verse, string styles)
        {
            text = StringUtils.EscapeHtml(text, false);
            var scrText = ScrTextCollection.Get(scrTextName);
            List<string> tagNames = scrText.DefaultStylesheet.GetTag("rb").OccursUnderList;
            bool allStylesValid = true;
            // Every pipe-separated style must be one that "rb" may occur under. A single style
            // outside that list makes the text plain.
            foreach (string style in styles.Split(new[] {'|'}))
                allStylesValid &= tagNames.Contains(style);

            if (!allStylesValid || !RubyGlossing.HasGlosses(scrText))
                return RenderSpaces(text, true);

            var strBldr = new StringBuilder();
            // Each found base text gets a guess link. hasOneMeaning is true when the glossing has
            // exactly one meaning for it.
            FindRubyGlossesInText(scrText, text,
                (baseText, glosses) => AppendRubyHtml(strBldr, baseText, glosses, verse, true, scrText.RubyGlossing.MeaningCount(baseText) == 1),
                (nonRubyChar, index) =>
                    {
                        // A leading space becomes NBSP and existing NBSPs show as '~', matching
                        // RenderSpaces.
                        if (nonRubyChar == ' ' && index == 0)
                            strBldr.Append('\xA0');
                        else
                            strBldr.Append(nonRubyChar == '\xA0' ? '~' : nonRubyChar);
                    });

            return strBldr.ToString();
        }

        [PreserveAttribute]
        public static void FindRubyGlossesInText(ScrText scrText, string text, Action<string, string[]> foundRuby, Action<char, int> foundNonRuby)
        {
            // offset is the first character not yet reported. With a location at 3 whose base text
            // is two characters long, characters 0 to 2 go to foundNonRuby and scanning resumes at
            // 5.
            var offset = 0;
            foreach (RubyLocation loc in scrText.RubyGlossing.FindRubyLocationsInText(text))
            {
                for (var i = offset; i < loc.Offset; i++)
                    if (foundNonRuby != null)
                        foundNonRuby(text[i], i);
                // Without a Ruby entry the location covers the one character at its offset and
                // gets a single NBSP gloss.
                var baseText = loc.Ruby != null ? loc.Ruby.BaseText : Convert.ToString(text[loc.Offset]);
                var meaning = loc.Ruby != null ? scrText.RubyGlossing.GetMeaningsByCount(loc.Ruby.BaseText).FirstOrDefault() : null;
                var glosses = meaning != null ? meaning.Meaning.Glosses : new[] {"&#160;"};
                foundRuby(baseText, glosses);
                offset = loc.Offset + baseText.Length;
            }
            for (var i = offset; i < text.Length; i++)
                if (foundNonRuby != null) 
                    foundNonRuby(text[i], i);
        }

        /// <summary>
        /// Returns a string containing the ruby markup for one base text / gloss pair.
        /// </summary>
        /// <returns>A string containing the ruby markup for one base text / gloss pair.</returns>
        [PreserveAttribute]  // called through Xslt Transforms
        public static string GetRubyHtml(string scrTextName, string baseText, string glossText, string verse, bool createLinks)
        {
            StringBuilder strBldr = new StringBuilder();
            // Output built here is never a guess and is treated as having one meaning.
            string[] glosses = UsfmToken.ParseRubyGlosses(glossText, createLinks);
            AppendRubyHtml(strBldr, baseText, glosses, verse, false, true, null, createLinks);
            return strBldr.ToString();
        }

        [PreserveAttribute]
        public static void AppendRubyInnerHtml(StringBuilder strBldr, string baseText, string[] glosses, bool isGuess, bool hasOneMeaning)
        {
            var variantGlossClasses = new List<string>(2);
            if (isGuess)
                variantGlossClasses.Add(hasOneMeaning ? "oneGloss" : "multiOrZeroGloss");

            // With several glosses each base character pairs with one gloss in its own ruby
            // element. Mismatched counts get the "invalid" class, and the short side is padded
            // with NBSP placeholders. Base "ab" with glosses x, y, z gives three pairs, the third
            // rb a placeholder.
            var numGlossPairs = Math.Max(baseText.Length, glosses.Length);
            if (glosses.Length > 1)
            {
                if (baseText.Length != glosses.Length)
                    variantGlossClasses.Add("invalid");
                var classAttribute = variantGlossClasses.Count > 0 ? " class='" + String.Join(" ", variantGlossClasses) + "'" : "";
                for (int i = 0; i < numGlossPairs; i++)
                {
                    var rb_ph = (i >= baseText.Length) ? " placeholder='true'" : "";
                    var rt_ph = (i >= glosses.Length) ? " placeholder='true'" : "";
                    strBldr.Append("<ruby>");
                    strBldr.AppendFormat("<rb{0}>{1}</rb>", rb_ph,
                        baseText.Length <= i ? "&#160;" : Convert.ToString(baseText[i]));
                    strBldr.AppendFormat("<rt{0}{1}>{2}</rt>", classAttribute, rt_ph,
                        glosses.Length > i && glosses[i].Length > 0 ? glosses[i] : "&#160;");
                    strBldr.Append("</ruby>");
                }
            }
            else
            {
                // With zero or one gloss all base characters share one rt spanning them. At least
                // one rb is written, so an empty base gives one placeholder rb and the "invalid"
                // class.
                numGlossPairs = Math.Max(numGlossPairs, 1);
                strBldr.Append("<ruby><rbc>");
                for (int i = 0; i < numGlossPairs; i++)
                {
                    var rb_ph = (i >= baseText.Length) ? " placeholder='true'" : "";
                    strBldr.AppendFormat("<rb{0}>{1}</rb>", rb_ph,
                        baseText.Length <= i ? "&#160;" : Convert.ToString(baseText[i]));
                }
                // An empty single gloss counts as no gloss, and the rt becomes an NBSP
                // placeholder.
                var isGloss = glosses.Length == 1 && glosses[0].Length > 0;
                if (baseText == "")
                    variantGlossClasses.Add("invalid");
                var classAttribute = variantGlossClasses.Count > 0 ? " class='" + String.Join(" ", variantGlossClasses) + "'" : "";
                strBldr.AppendFormat("</rbc><rtc><rt rbspan='{0}'{1}{2}>{3}</rt></rtc></ruby>",
                    numGlossPairs,
                    classAttribute,
                    isGloss ? "" : " placeholder='true'",
                    isGloss ? glosses[0] : "&#160;");
            }
        }

        [PreserveAttribute]
        public static string GetLinkHref(string baseText, string verse, bool isGuess, ref string guid)
        {
            // guid is passed by ref so the caller reuses the same id for the element's id
            // attribute.
            if (guid == null)
                guid = CreateGuid();
            // Example: "ruby:<guid>:<base>:<verse>:True", with isGuess written as a bool.
            return string.Format("ruby:{0}:{1}:{2}:{3}", guid, baseText, verse, isGuess);
        }

        [PreserveAttribute]
        public static void AppendRubyHtml(StringBuilder strBldr, string baseText, string[] glosses,
            string verse, bool isGuess, bool hasOneMeaning, string guid = null, bool createLinks = true)
        {
            // Nothing is written for a confirmed entry with no glosses; guesses are always
            // rendered.
            if (glosses.Length == 0 && !isGuess)
                return;

            var href = GetLinkHref(baseText, verse, isGuess, ref guid);
            if (createLinks)
                strBldr.Append("<a href='" + href + "' id='" + guid + "'>");
            else
                strBldr.Append("<span id='ruby:" + guid + "' contenteditable='false'>");

            AppendRubyInnerHtml(strBldr, baseText, glosses, isGuess, hasOneMeaning);

            strBldr.Append(createLinks ? "</a>" : "</span>");
        }

        [PreserveAttribute]
        public static string GetStyleAttributeStr(string scrTextName, string bookId, int attributeCount, string markerName, string attributeName, string attributeValue)
        {
            var scrText = ScrTextCollection.Get(scrTextName);
            // An empty book id falls back to the project's default stylesheet.
            var stylesheet = !string.IsNullOrEmpty(bookId) ? scrText.ScrStylesheet(Canon.BookIdToNumber(bookId)) :
                scrText.DefaultStylesheet;
            var style = stylesheet.GetTag(markerName);
            var aName = style.DefaultAttribute.ToString();
            // The bare value is returned only when this is the marker's default attribute and the
            // only attribute; otherwise the result is name="value".
            return (aName == attributeName) && (attributeCount == 1) ? attributeValue : attributeName + "=\"" + attributeValue + "\"";
        }

        //Replaces spaces at the start and end of the textNode with nbsp.
        //Also optionally turns NBSPs in the text to '~'
        [PreserveAttribute] // called through Xslt transforms
        public static string RenderSpaces(string str, bool nbspToTilde)
        {
            StringBuilder strBldr = new StringBuilder(str);
            for (int i = 0; i < str.Length; i++)
            {
                // A space becomes NBSP when it is first in the string or next to other whitespace,
                // so runs survive HTML rendering while a single space between words stays. The
                // neighbours are read from the original string, so "a  b" becomes a, NBSP, NBSP,
                // b.
                if (str[i] == ' ')
                {
                    if (i == 0)
                        strBldr[i] = '\xA0';
                    else if (i > 0 && Char.IsWhiteSpace(str[i - 1]))
                        strBldr[i] = '\xA0';
                    else if (i < str.Length - 1 && Char.IsWhiteSpace(str[i + 1]))
                        strBldr[i] = '\xA0';
                }
                else if (nbspToTilde && str[i] == '\xA0')
                    strBldr[i] = '~';
            }
            return strBldr.ToString();
        }

        [PreserveAttribute]
        public static string DisplayWordBreakChars(string text, string scrTextName)
        {
            var wordBreakCharMapping = ScrTextCollection.Get(scrTextName).Language.WordBreakCharMapping;
            // An empty mapping leaves the text untouched. Otherwise each mapped character is
            // replaced one for one, so the length never changes.
            if (wordBreakCharMapping.Count == 0)
                return text;
            var bldr = new StringBuilder(text);
            for (int j = 0; j < bldr.Length; j++)
            {
                char mappedChar;
                if (wordBreakCharMapping.TryGetValue(bldr[j], out mappedChar))
                    bldr[j] = mappedChar;
            }
            return bldr.ToString();
        }

        #endregion

        #region Other utility functions

        /// <summary>
        /// Finds the scaled figure path. This function will find whether a given figure file
        /// exists in a location accessible to the given project.  If it does not, the corresponding .jpg
        /// file path is returned instead.</summary>
        /// <param name="scrTextName">scripture text name</param>
        /// <param name="figName">figure name</param>
        /// <returns>the scaled figure path or the original figure path</returns>
        [PreserveAttribute] // Used in XSLT
        public static string FindScaledFigurePath(string scrTextName, string figName)
        {
            var scrText = ScrTextCollection.Find(scrTextName);
            if (scrText == null || string.IsNullOrEmpty(figName))
                return ("");
            // Both the named figure and its .jpg counterpart are made accessible, and the named
            // file is preferred when it exists.
            string varFigName = scrText.FileManager.MakeSureFigureIsAccessible(figName);
            string scaledFigPath =
                scrText.FileManager.MakeSureFigureIsAccessible(Path.ChangeExtension(figName, ".jpg"));
            if (Platform.IsAndroid || Platform.IsIos)
            {
                // On mobile the path is returned as a URI. '%' is escaped to "%25" first so it is
                // not read as a percent escape.
                return UriHelper.CreateUri((File.Exists(varFigName) ? varFigName : scaledFigPath).Replace("%", "%25")).ToString();
            }
            // Elsewhere the path is made relative to the grandparent of the project directory. The
            // leading separator is dropped only for the existence check.
            var projectDirPath = new DirectoryInfo(scrText.Directory).Parent;
            if (projectDirPath != null)
            {
                var ccDirPath = projectDirPath.Parent;
                varFigName = varFigName.Replace(ccDirPath.FullName, string.Empty);
                scaledFigPath = scaledFigPath.Replace(ccDirPath.FullName, string.Empty);
                return (File.Exists(
                    Path.Combine(ccDirPath.FullName, varFigName.Substring(1)))
                    ? varFigName
                    : scaledFigPath).Replace("%", "%25");
            }
            // Returned when the project directory has no parent.
            return (string.Empty);
        }

        [PreserveAttribute] // Used in XSLT
        public static string GetNthCaller(string callers, int n)
        {
            // A blank caller list falls back to the letters a to z.
            if (callers == null || callers.Trim() == "")
                callers = "a b c d e f g h i j k l m n o p q r s t u v w x y z";
            var chars = callers.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // n is 1-based and wraps, so with the default list n=27 gives "a".
            return chars[((n - 1) % chars.Length)];
        }

        [PreserveAttribute] // Used in XSLT
        public string FilterNonNoteContent(string usfm)
        {
            // Bare verse, chapter, note and note-end markers followed by a space or the end of the
            // string are removed before tokenizing. Note tokens are then dropped.
            usfm = Regex.Replace(usfm, @"\\(v|c|f|x|id|fe|ef|ex)($| )", "");

            var tokens = UsfmToken.Tokenize(scrStylesheet, usfm);
            return UsfmToken.ToUsfm(tokens.Where(t => t.Type != UsfmTokenType.Note));
        }

        [PreserveAttribute]
        public string CurrentVerse(string verse)
        {
            // Blank input reads the current verse without changing it; any other value replaces it
            // and is returned.
            if (String.IsNullOrWhiteSpace(verse))
                return _currentVerse;
            return _currentVerse = verse;
        }

        [PreserveAttribute]
        public string RangeMarker(string baseMarker, string colspan)
        {
            return ScrStylesheet.RangeMarker(baseMarker, colspan);
        }

        private static void AddAttribute(StringBuilder bldr, string attrValue, Enum<AttributeName> attrName)
        {
            if (!String.IsNullOrEmpty(attrValue))
            {
                // The first attribute is preceded by '|' and later ones by a space, giving
                // |name="value" name2="value2".
                bldr.Append(bldr.Length == 0 ? "|" : " ");
                bldr.Append(String.Format("{0}=\"{1}\"", attrName, attrValue));
            }
        }
        #endregion
    }
}
