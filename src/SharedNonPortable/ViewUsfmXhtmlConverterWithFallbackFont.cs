/*
 * Builds a USFM-to-XHTML view converter from a project, passing the project's stylesheet,
 * versification, language and layout settings to the base constructor. The FallbackDefaultFont
 * setting is added as a second font when it is set.
 */
using System;
using System.Collections.Generic;
using Paratext.InternalShared.ScriptureEditor;
using Paratext.Data;

namespace SharedNonPortable
{
    internal class ViewUsfmXhtmlConverterWithFallbackFont : ViewUsfmXhtmlConverter
    {
        /// <summary>
        /// For example, ("A", "") gives ["A"] and ("A", "B") gives ["A", "B"]; a fallback of only
        /// whitespace counts as unset.
        /// </summary>
        public static string[] FontWithFallback(string font, string fallback)
        {
            return string.IsNullOrWhiteSpace(fallback) ? new[] { font } : new[] { font, fallback };
        }

        /// <summary>
        /// An empty CrossReferenceCallers value is replaced by † as the cross-reference caller.
        /// </summary>
        public ViewUsfmXhtmlConverterWithFallbackFont(ScriptureView view, ScrText scrText, int bookNum,
            IEnumerable<AnnotationSource> annotationSources, ShowNotes shownotes,
            IEnumerable<Tuple<string, object>> extraParams = null)
            : base(view, annotationSources, shownotes, scrText.Name, bookNum, scrText.ScrStylesheet(bookNum),
                   scrText.Settings.Versification, FontWithFallback(scrText.Language.FontName, scrText.Settings.GetSetting("FallbackDefaultFont", "")), scrText.Language.FontFeatures, scrText.Language.HtmlLang, scrText.Language.FontSize, scrText.Directory,
                  scrText.SettingsDirectory, scrText.Language.FootnoteCallers, scrText.Language.CrossReferenceCallers != "" ? scrText.Language.CrossReferenceCallers : "†", scrText.RightToLeft, scrText.Settings.Vertical, extraParams)
        {
        }
    }
}
