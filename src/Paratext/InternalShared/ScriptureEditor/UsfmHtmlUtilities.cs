using System;
using Paratext.Data;

namespace Paratext.InternalShared.ScriptureEditor
{
    /// <summary>
    /// This class is used primarily as a conversion utility which tends to create noisy and complex XPath and XSLT
    /// This should be rolled into the xsl extensions class. It has been split out for now because of compile time
    /// constraints on the comple XHTML script
    /// </summary>
    public class UsfmHtmlUtilities
    {
        #region XSLT Utility Functions

        /// <summary>
        /// Does any post processing on the usfm that the Xslt transform has created.
        /// </summary>
        public static string PostprocessUsfm(string htmlUsfm)
        {
            // Turns non-breaking spaces back into plain spaces and drops U+FEFF characters left in
            // the transform output.
            return htmlUsfm.Replace('\xA0', ' ').Replace("\uFEFF", "");
        }

        /// <summary>
        /// unpacks the usfm stored in the comments and splits based on \n so we can drop other html attributes, etc
        /// We also add a space before the completed comment where there was a nl, and removed irrelevant \n and spaces.
        /// </summary>
        public static string ExtractEncodedUsfmComment(string commentString, bool replaceLeadingNewLineWithWhiteSpace)
        {
            // Only comments that begin with the "usfm:" prefix carry USFM; any other comment
            // yields an empty string.
            if (!commentString.StartsWith("usfm:"))
                return string.Empty;

            string usfm = PostprocessUsfm(XsltExtensions.UnescapeComment(commentString.Substring(5)));
            if (usfm.StartsWith("\n"))
            {
                if (replaceLeadingNewLineWithWhiteSpace)
                    usfm = " " + usfm.Substring(1);
                else
                    usfm = usfm.Substring(1);
            }
            // Every remaining newline becomes one space, and a space already before a newline
            // absorbs it, so "a \nb" becomes "a b".
            usfm = usfm.Replace(" \n", " ").Replace("\n", " ");
            return usfm;
        }

        public static ScrTag MarkerToTag(string marker, ScrStylesheet scrStylesheet)
        {
            return scrStylesheet.GetTag(marker);
        }

        #endregion
    }
}
