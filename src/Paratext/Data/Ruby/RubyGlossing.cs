using System;
using System.Collections.Generic;

namespace Paratext.Data.Ruby
{
	/// <summary>
	/// The ruby glosses of a project (glosses shown above base characters). PTLite keeps no ruby glosses: no project
	/// has any, so the text shows without them.
	/// </summary>
	public class RubyGlossing
	{
		/// <summary>Whether the project has ruby glosses (never, in PTLite).</summary>
		public static bool HasGlosses(ScrText scrText) => false;

		/// <summary>
		/// Each of these throws on every call: a caller should ask HasGlosses, which is always
		/// false, before using any of them.
		/// </summary>
		public static void EnsureFileExists(ScrText scrText) => throw new NotSupportedException("PTLite keeps no ruby glosses");

		public int MeaningCount(string baseText) => throw new NotSupportedException("PTLite keeps no ruby glosses");

		public IEnumerable<RubyLocation> FindRubyLocationsInText(string text) => throw new NotSupportedException("PTLite keeps no ruby glosses");

		public IEnumerable<RubyMeaningCount> GetMeaningsByCount(string baseText) => throw new NotSupportedException("PTLite keeps no ruby glosses");
	}

	/// <summary>Where a glossed base text occurs in a text.</summary>
	public class RubyLocation
	{
		public int Offset { get; set; }

		/// <summary>The base text found there, or null for a single unglossed character.</summary>
		public RubyText Ruby { get; set; }
	}

	public class RubyText
	{
		public string BaseText { get; set; }
	}

	/// <summary>A meaning of a base text and how often it is used.</summary>
	public class RubyMeaningCount
	{
		public RubyMeaning Meaning { get; set; }

		public int Count { get; set; }
	}

	public class RubyMeaning
	{
		public string[] Glosses { get; set; }
	}
}
