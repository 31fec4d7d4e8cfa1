namespace Paratext.Data
{
	/// <summary>A log that a platform writes its messages to.</summary>
	public interface ILog
	{
		/// <summary>
		/// Each message has a tag given apart from it, at one of two levels: warning or error.
		/// </summary>
		void Warn(string tag, string message);

		void Error(string tag, string message);
	}
}
