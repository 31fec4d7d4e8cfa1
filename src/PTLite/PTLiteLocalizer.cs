using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NetLoc;
using Newtonsoft.Json;

namespace PTLite
{
	/// <summary>
	/// A localizer over an XLIFF file: each trans-unit's source (the English text) maps to its target.
	/// The same table goes to the page as JSON.
	/// </summary>
	public class PTLiteLocalizer : Localizer
	{
		readonly Dictionary<string, string> _strings;

		/// <param name="xliff">The XLIFF file's text.</param>
		/// <param name="sourceWhenUntranslated">a unit with no target gives its source text</param>
		public PTLiteLocalizer(TextReader xliff, bool sourceWhenUntranslated)
		{
			_strings = new Dictionary<string, string>();
			foreach (XElement unit in XDocument.Load(xliff).Descendants().Where(e => e.Name.LocalName == "trans-unit"))
			{
				string source = unit.Elements().FirstOrDefault(e => e.Name.LocalName == "source")?.Value;
				string target = unit.Elements().FirstOrDefault(e => e.Name.LocalName == "target")?.Value;
				// A unit without a source is skipped, and an empty target counts as untranslated.
				// A later unit with the same source overwrites an earlier one.
				if (source != null && (!string.IsNullOrEmpty(target) || sourceWhenUntranslated))
					_strings[source] = string.IsNullOrEmpty(target) ? source : target;
			}
			SetStrings(_strings);
		}

		/// <summary>
		/// Serializes the same table given to SetStrings, so the page and C# translate alike.
		/// </summary>
		public string GetJSON() => JsonConvert.SerializeObject(_strings);
	}
}
