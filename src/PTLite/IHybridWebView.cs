/*
 * Declares a web view with a title that can refresh its height and run JavaScript strings.
 */
namespace PTLite
{
	public interface IHybridWebView
	{
		string Title { get; set; }

		void RefreshHeight();

		void RunJavascript(string js);
	}
}
