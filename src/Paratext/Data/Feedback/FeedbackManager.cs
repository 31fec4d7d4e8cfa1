using System.Collections.Generic;

namespace Paratext.Data.Feedback
{
	/// <summary>The service that takes users' feedback and problem reports (an issue tracker).</summary>
	public interface ITrackerManager
	{
		/// <summary>Files a report (a title, its text and the files at the paths of the attachments) and gives its issue id.</summary>
		string CreateIssue(string title, string description, IEnumerable<string> attachments);
	}

	/// <summary>
	/// Tracker is null until Initialize is called, and a later call replaces it.
	/// </summary>
	public static class FeedbackManager
	{
		public static ITrackerManager Tracker { get; private set; }

		public static void Initialize(ITrackerManager tracker)
		{
			Tracker = tracker;
		}
	}
}
