/*
 * User feedback report fields sent from the web view, with optional HTML and screenshot data.
 */
using Xamarin.Forms.Internals;

namespace PTLite.jsonInterops
{
	public class UserFeedback
	{
		public string title;
		public string steps;
		public string result;
		public string expectedResult;
		public string severity;
		public string project;
		public string repeatable;
		public string organization;
		public bool sendScreenshot;
		public string html;
		public string screenshotDataUrl;

		/// <summary>
		/// Private, so instances are created by deserialization or reflection, not by new.
		/// </summary>
		[Preserve]
		private UserFeedback()
		{
		}
	}
}
