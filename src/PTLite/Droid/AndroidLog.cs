using Android.Util;
using Paratext.Data;

namespace PTLite.Droid
{
	/// <summary>Writes Paratext's log messages to Android's log.</summary>
	public class AndroidLog : ILog
	{
		/// <summary>
		/// The tag becomes the Android log tag and the message passes through unchanged.
		/// </summary>
		public void Warn(string tag, string message) => Log.Warn(tag, message);

		public void Error(string tag, string message) => Log.Error(tag, message);
	}
}
