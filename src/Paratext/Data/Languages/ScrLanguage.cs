using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Paratext.Data.ProjectSettingsAccess;

namespace Paratext.Data.Languages
{
	/// <summary>
	/// How a project's language is written and shown: its font and size (the DefaultFont and DefaultFontSize settings),
	/// its direction (the language's LDML file in the project folder, named by its tag), and the callers of its notes.
	/// What the platform decides (the font a device uses, the HTML lang) comes through the platform's extensions.
	/// </summary>
	public class ScrLanguage
	{
		readonly ProjectSettings _settings;
		readonly string _ldmlPath;

		public ScrLanguage(ProjectSettings settings, string projectDirectory)
		{
			_settings = settings;
			// The path is fixed at construction, so a later change of LanguageID doesn't move it.
			// For the tag "sr-Latn" it is sr-Latn.ldml in the project folder.
			_ldmlPath = Path.Combine(projectDirectory, settings.LanguageID.Id + ".ldml");
		}

		public LanguageId LanguageId => _settings.LanguageID;

		internal string FontNameInternal => _settings.DefaultFont;

		internal int FontSizeInternal => _settings.DefaultFontSize;

		public string FontName => this.GetFontName();

		public int FontSize => this.GetFontSize();

		/// <summary>The OpenType features of the font, as CSS font-feature-settings gives them ("" for none).</summary>
		public string FontFeatures => this.GetFontFeatures();

		/// <summary>The lang attribute for the text's HTML ("" for none).</summary>
		public string HtmlLang => this.GetHtmlLang();

		/// <summary>The callers of footnotes, separated by spaces, from the FootnoteCallers setting; "" for the views' own (a, b, c...).</summary>
		public string FootnoteCallers => _settings.GetSetting("FootnoteCallers", "");

		/// <summary>The callers of cross references, separated by spaces; "" for the views' own.</summary>
		public string CrossReferenceCallers => "";

		/// <summary>True when the LDML file's layout orders characters right to left.</summary>
		public bool RightToLeft
		{
			get
			{
				// Without an LDML file the text is left to right. A malformed file makes Load
				// throw.
				if (!File.Exists(_ldmlPath))
					return false;
				XElement order = XDocument.Load(_ldmlPath).Descendants("characterOrder").FirstOrDefault();
				// Only the first characterOrder element counts, and after trimming it must read
				// exactly right-to-left.
				return order != null && order.Value.Trim() == "right-to-left";
			}
		}

		/// <summary>
		/// How the language's characters make words, from the LDML file's exemplar characters: the main and auxiliary ones are
		/// its letters, those of type "wordMedial" its word-medial punctuation, those of type "wordForming" its other
		/// word-forming characters. Without the file every Unicode letter is a letter. The file is read again only when it has changed.
		/// </summary>
		public CharacterCategorizer CharacterCategorizer
		{
			get
			{
				// A missing file gives a fixed placeholder time. That absence is cached too, and a
				// file written later changes the time and forces a reread.
				DateTime written = File.GetLastWriteTimeUtc(_ldmlPath);
				if (_categorizer != null && written == _categorizerWritten)
					return _categorizer;
				var exemplars = (File.Exists(_ldmlPath) ? XDocument.Load(_ldmlPath).Descendants("exemplarCharacters") : Enumerable.Empty<XElement>())
					.ToLookup(e => (string)e.Attribute("type") ?? "", e => e.Value.Trim('[', ']'));
				_categorizerWritten = written;
				// Main and auxiliary letters are joined with a space into one list.
				return _categorizer = new CharacterCategorizer(string.Join(" ", exemplars[""].Concat(exemplars["auxiliary"])),
					string.Join(" ", exemplars["wordMedial"]), string.Join(" ", exemplars["wordForming"]), Culture);
			}
		}

		CharacterCategorizer _categorizer;
		DateTime _categorizerWritten;

		/// <summary>The culture of the language's code, whose case rules the language follows; invariant when the code names none.</summary>
		CultureInfo Culture
		{
			get
			{
				try
				{
					return CultureInfo.GetCultureInfo(LanguageId.Id);
				}
				catch (CultureNotFoundException)
				{
					return CultureInfo.InvariantCulture;
				}
			}
		}

		/// <summary>The characters of the language as the checks see them (they read them through its character categorizer).</summary>
		public LanguageCharacters Characters { get; } = new LanguageCharacters();

		/// <summary>The text cut into characters, each with the combining marks that follow it (a surrogate pair is one character).</summary>
		public IEnumerable<string> CharacterSequences(string text)
		{
			for (int i = 0; i < text.Length;)
			{
				// A high surrogate at the very end is taken alone. "e" with a combining acute
				// accent, then "x", gives two sequences.
				int end = i + (char.IsHighSurrogate(text[i]) && i + 1 < text.Length ? 2 : 1);
				// Only non-spacing marks attach. Spacing and enclosing marks start a sequence of
				// their own.
				while (end < text.Length && CharUnicodeInfo.GetUnicodeCategory(text[end]) == UnicodeCategory.NonSpacingMark)
					end++;
				yield return text.Substring(i, end - i);
				i = end;
			}
		}

		/// <summary>The characters shown in place of word-break characters (none here).</summary>
		public Dictionary<char, char> WordBreakCharMapping { get; } = new Dictionary<char, char>();
	}

	/// <summary>The characters of a language, for the checks.</summary>
	public class LanguageCharacters
	{
	}
}
