/*
 * Declares a contract for views that produce their content as HTML strings.
 */
using PTLite;
using PTLite.jsonInterops;

namespace PTLite.HtmlViews
{
	interface IHtmlView
	{
		string GetHtml();
	}
}
