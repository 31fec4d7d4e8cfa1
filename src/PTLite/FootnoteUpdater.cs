/*
 * Renders a footnote's USFM to HTML, takes the inner text of the outermost span, splits it on HTML
 * comment delimiters and passes the first five pieces to the web view's updateFootnote script.
 */
using PTLite.jsonInterops;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace PTLite
{
	static class FootnoteUpdater
	{
        public static void UpdateFootnote(IContent content, IHybridWebView webView, string project, FootnoteJS footnoteJs)
		{
			string html = content.ConvertUsfmToHtml(project, footnoteJs.usfm, "Basic");

			int start = html.IndexOf("<span", StringComparison.Ordinal);
			int contentStart = start == -1 ? -1 : html.IndexOf(">", start + 4, StringComparison.Ordinal) + 1;
			int end = html.LastIndexOf("</span>", StringComparison.Ordinal);

			// Without a span there is nothing to show, so the footnote is cleared with five empty
			// strings.
			if (start == -1 || end == -1)
			{
				webView.RunJavascript("window.updateFootnote(" + 
										JsString(footnoteJs.footnoteId) + ", '', '', '', '', '');");
				return;
			}

			string contentStr = html.Substring(contentStart, end - contentStart);
			string[] tokens = contentStr.Split(new [] { "-->", "<!--" }, StringSplitOptions.RemoveEmptyEntries);
			// Exactly six non-empty pieces are expected, and the sixth is dropped below.
			if (tokens.Length != 6)
			{
				content.TraceError("Unexpected footnote format");
				return;
			}
			tokens = tokens.Take(5).ToArray();
			webView.RunJavascript("window.updateFootnote(" +
				JsString(footnoteJs.footnoteId) + ", " + 
				JsString(tokens[0]) + ", " +
				JsString(tokens[1]) + ", " +
				JsString(tokens[2]) + ", " +
				JsString(tokens[3]) + ", " +
				JsString(tokens[4]) + ");");

		}

		private static string JsString(object value)
		{
			// Quotes and escapes the text with single quotes so it forms a valid script literal,
			// and null becomes an empty string.
			return JsonConvert.ToString(Convert.ToString(value), '\'');
		}
    }
}
