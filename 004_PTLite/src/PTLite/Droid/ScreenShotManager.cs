using System;

namespace PTLite.Droid
{
	/// <summary>The screenshot and page html that go with a feedback report.</summary>
	public static class ScreenShotManager
	{
		public static string Screenshot => throw new NotImplementedException("J50");

		public static string HtmlAsFile => throw new NotImplementedException("J50");

		public static string Html
		{
			set => throw new NotImplementedException("J50");
		}

		public static void Snap() => throw new NotImplementedException("J50");
	}
}
