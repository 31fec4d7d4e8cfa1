namespace Paratext.Data.Feedback
{
	/// <summary>The service that takes users' feedback and problem reports (an issue tracker).</summary>
	public interface ITrackerManager
	{
	}

	public static class FeedbackManager
	{
		public static ITrackerManager Tracker { get; private set; }

		public static void Initialize(ITrackerManager tracker)
		{
			Tracker = tracker;
		}
	}
}
