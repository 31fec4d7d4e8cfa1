/*
 * Converts USFM text to a USX XML string with the inherited conversion, optionally annotating it.
 */
using System;
using System.Collections.Generic;
using Paratext.Data;
using Paratext.InternalShared.ScriptureEditor;

internal class ViewUsfmUsxConverter : ViewUsfmXhtmlConverter
{
	public ViewUsfmUsxConverter(ScriptureView view, ScrText scrText, int bookNum, IEnumerable<AnnotationSource> annotationSources,
		ShowNotes shownotes, IEnumerable<Tuple<string, object>> extraParams = null)
		: base(view, scrText, bookNum, annotationSources, shownotes, extraParams)
	{
	}
	public string UsfmToUsx(string usfm, bool includeAnnotations = false)
	{
		var usx = ConvertUsfmToUsx(usfm);
		// A null conversion result skips annotation and is returned as null; otherwise the outer
		// XML of the annotated document is the result.
		if (includeAnnotations && usx != null)
		{
			AnnotateUsx(usx, true);
		}

		if (usx == null)
			return null;

		return usx.OuterXml;
	}
}
