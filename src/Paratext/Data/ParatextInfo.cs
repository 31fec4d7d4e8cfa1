using NetLoc;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>Where the program's shipped Paratext files are (the app's paratext files, set at start).</summary>
	public static class ParatextInfo
	{
		/// <summary>
		/// Null until the application sets it.
		/// </summary>
		public static string BaseFolder { get; set; }
	}

	/// <summary>
	/// Ways of writing a VerseRef for the user to read.
	/// </summary>
	public static class VerseRefX
	{
		/// <summary>A reference as the user reads it: its book's id in the interface language, then its chapter and verse.</summary>
		public static string ToLocalizedString(VerseRef vref) => Localizer.Str(vref.Book) + " " + vref.Chapter + ":" + vref.Verse;
	}
}
