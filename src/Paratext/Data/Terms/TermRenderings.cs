using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Paratext.Data.Linguistics;
using SIL.Scripture;

namespace Paratext.Data.Terms
{
	/// <summary>How a term stands in a project's verses.</summary>
	public enum BiblicalTermStatus
	{
		/// <summary>No rendering is found and the occurrence is not denied.</summary>
		Missing,
		Rendered,
		/// <summary>The occurrence has no rendering, and the project says so.</summary>
		Denied,
	}

	/// <summary>Gives the text of a verse of a project in which a term's renderings are looked for.</summary>
	public interface IBiblicalTermsTextProvider
	{
		string GetVerseText(ScrText scrText, VerseRef vref);
	}

	/// <summary>
	/// A project's renderings of the biblical terms, kept in TermRenderings.xml in its folder: each TermRendering element
	/// with the term's Id, Guess, its Rendering elements, Notes (the renderings' description) and the Denial elements of the
	/// occurrences denied (BBBCCCVVV in the project's versification).
	/// </summary>
	public class TermRenderings
	{
		const string FileName = "TermRenderings.xml";
		/// <summary>
		/// One instance per ScrText, kept for the process, and never removed here.
		/// </summary>
		static readonly Dictionary<ScrText, TermRenderings> _renderings = new Dictionary<ScrText, TermRenderings>();
		readonly ScrText _scrText;
		readonly Dictionary<string, TermRendering> _entries = new Dictionary<string, TermRendering>();

		TermRenderings(ScrText scrText)
		{
			_scrText = scrText;
			// Without the file the project has no renderings, and nothing is written until Save.
			if (!scrText.FileManager.Exists(FileName))
				return;
			foreach (XElement entry in XDocument.Parse(scrText.FileManager.ReadAllText(FileName)).Root.Elements("TermRendering"))
			{
				// A missing Id is a null key and throws. With duplicate ids the later entry wins.
				_entries[(string)entry.Attribute("Id")] = new TermRendering
				{
					Guess = (bool?)entry.Attribute("Guess") ?? false,
					RenderingsEntries = entry.Elements("Rendering").Select(r => r.Value).ToList(),
					Notes = (string)entry.Element("Notes") ?? "",
					Denials = entry.Elements("Denial").Select(d => (int)d).ToList(),
				};
			}
		}

		public static TermRenderings GetTermRenderings(ScrText scrText)
		{
			lock (_renderings)
			{
				if (!_renderings.TryGetValue(scrText, out TermRenderings renderings))
					_renderings[scrText] = renderings = new TermRenderings(scrText);
				return renderings;
			}
		}

		public bool HasEntry(string termId) => _entries.ContainsKey(termId);

		/// <summary>A term's rendering; a term that has none gets an empty one.</summary>
		public TermRendering GetRendering(string termId)
		{
			lock (_entries)
			{
				// The empty entry is added to the list, so changes made to it are kept and saved.
				if (!_entries.TryGetValue(termId, out TermRendering rendering))
					_entries[termId] = rendering = new TermRendering();
				return rendering;
			}
		}

		/// <summary>The project's write lock, held while the renderings change (its release tells the project's listeners).</summary>
		public IDisposable UpdateLock(bool write) => WriteLockManager.Default.ObtainLock(WriteScope.ProjectText(_scrText));

		public void Save()
		{
			lock (_entries)
			{
				// Entries with no renderings, notes or denials are left out, so GetRendering's
				// empty entries never reach the file. A kept entry always gets a Notes element,
				// even an empty one.
				_scrText.FileManager.WriteAllText(FileName, new XElement("TermRenderingsList", _entries
					.Where(e => e.Value.RenderingsEntries.Count > 0 || e.Value.Notes.Length > 0 || e.Value.Denials.Count > 0)
					.Select(e => new XElement("TermRendering", new XAttribute("Id", e.Key), new XAttribute("Guess", e.Value.Guess),
						e.Value.RenderingsEntries.Select(r => new XElement("Rendering", r)), new XElement("Notes", e.Value.Notes),
						e.Value.Denials.Select(d => new XElement("Denial", d))))).ToString());
			}
		}
	}

	/// <summary>
	/// A project's renderings of a term: each a word or words, where "*" stands for any letters ("light*" is found in
	/// "lights"); a found rendering renders the term in a verse.
	/// </summary>
	public class TermRendering
	{
		List<string> _renderings = new List<string>();

		/// <summary>True while the renderings are a guess that no one has approved.</summary>
		public bool Guess { get; set; }

		/// <summary>The renderings, trimmed; empty ones are left out.</summary>
		public List<string> RenderingsEntries
		{
			get => _renderings;
			// [" light* ", "", "light*", null] becomes ["light*"]. Duplicates are compared with
			// case. Setting null throws.
			set => _renderings = value.Select(r => (r ?? "").Trim()).Where(r => r.Length > 0).Distinct().ToList();
		}

		/// <summary>The description of the renderings.</summary>
		public string Notes { get; set; } = "";

		/// <summary>The occurrences (BBBCCCVVV) where the project renders the term otherwise.</summary>
		public List<int> Denials { get; set; } = new List<int>();

		public RenderingMatcher GetMatcher() => new RenderingMatcher(this);
	}

	/// <summary>How many of a term's occurrences are handled (rendered or denied), and its status over them all.</summary>
	public class RenderingCounts
	{
		public int Total { get; set; }

		public int Handled { get; set; }

		/// <summary>Missing when an occurrence is, else Denied when one is, else Rendered.</summary>
		public BiblicalTermStatus Status { get; set; }
	}

	/// <summary>Finds a term's renderings in a project's verses by the project's word rules.</summary>
	public class RenderingMatcher
	{
		readonly TermRendering _rendering;

		public RenderingMatcher(TermRendering rendering)
		{
			_rendering = rendering;
		}

		/// <summary>The counts of the occurrences (in the original versification) of a term; without a text provider the project's verses are read.</summary>
		public RenderingCounts RecheckItem(ScrText scrText, ParatextLexicalAnalyser analyser, IEnumerable<VerseRef> verseRefs,
			IBiblicalTermsTextProvider textProvider)
		{
			// Occurrences are moved into the project's versification first, because Denials and
			// verse texts use it.
			var statuses = verseRefs.Select(v => GetStatus(scrText, InVersification(v, scrText.Settings.Versification), textProvider)).ToList();
			return new RenderingCounts
			{
				Total = statuses.Count,
				Handled = statuses.Count(s => s != BiblicalTermStatus.Missing),
				Status = statuses.Contains(BiblicalTermStatus.Missing) ? BiblicalTermStatus.Missing :
					statuses.Contains(BiblicalTermStatus.Denied) ? BiblicalTermStatus.Denied : BiblicalTermStatus.Rendered,
			};
		}

		/// <summary>The term's status in a verse of the project (a reference in its versification).</summary>
		public BiblicalTermStatus GetStatus(ScrText scrText, VerseRef vref, IBiblicalTermsTextProvider textProvider)
		{
			// Denial is checked first, so a denied occurrence stays Denied even where a rendering
			// is found, and its text is never read.
			if (_rendering.Denials.Contains(vref.BBBCCCVVV))
				return BiblicalTermStatus.Denied;
			// A provider that gives null falls back to the project's own text.
			string text = textProvider?.GetVerseText(scrText, vref) ?? scrText.GetVerseText(vref);
			return FindRenderings(scrText, text).Any() ? BiblicalTermStatus.Rendered : BiblicalTermStatus.Missing;
		}

		/// <summary>Where the renderings stand in a verse's text: each a run of its words that a rendering's words match, case aside.</summary>
		public IEnumerable<StringRange> FindRenderings(ScrText scrText, string verseText)
		{
			CharacterCategorizer categorizer = scrText.CharacterCategorizer;
			StringRange[] words = new VerseParser(categorizer).ParseWords(verseText);
			// Verse words and rendering words are both lowercased by the project's categorizer, so
			// matching ignores case.
			string[] forms = words.Select(w => categorizer.ToLower(w.Substring(verseText))).ToArray();
			var found = new List<StringRange>();
			foreach (string rendering in _rendering.RenderingsEntries)
			{
				// A null separator splits on whitespace. Each word becomes a pattern anchored to a
				// whole word, with every other character escaped. After escaping, "*" reads as
				// "\*" and becomes ".*".
				Regex[] patterns = rendering.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
					.Select(w => new Regex("^" + Regex.Escape(categorizer.ToLower(w)).Replace(@"\*", ".*") + "$")).ToArray();
				// Every run of consecutive words is tried: a two-word rendering in a five-word
				// verse is tried at positions 0 to 3.
				for (int i = 0; i + patterns.Length <= words.Length; i++)
				{
					// Each match is added. Two renderings can add the same range, and matches can
					// overlap.
					if (Enumerable.Range(0, patterns.Length).All(j => patterns[j].IsMatch(forms[i + j])))
					{
						StringRange last = words[i + patterns.Length - 1];
						// The range runs from the first word's start to the last word's end. Words
						// at 4 (length 5) and 10 (length 2) give start 4, length 8.
						found.Add(new StringRange(words[i].Index, last.Index + last.Length - words[i].Index));
					}
				}
			}
			return found;
		}

		/// <summary>A reference in another versification.</summary>
		public static VerseRef InVersification(VerseRef vref, ScrVers versification)
		{
			// The change is made on a clone, leaving vref as it was.
			VerseRef copy = vref.Clone();
			copy.ChangeVersification(versification);
			return copy;
		}
	}
}
