using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data.Filters;
using SIL.Scripture;

namespace Paratext.Data.Find
{
	/// <summary>
	/// Finds text in the passages chosen from a project. A subclass says where the text comes from (GetText: a book, for chapter 0,
	/// or a chapter) and how it is written back (PutText, under the lock GetTextLock takes).
	/// </summary>
	public abstract class FindSource
	{
		protected readonly ScrText _scrText;
		protected SelectedPassages _chosenPassages;

		protected FindSource(ScrText scrText)
		{
			_scrText = scrText;
		}

		protected abstract string GetText(VerseRef vref);

		protected abstract void PutText(int bookNum, int chapterNum, string text, WriteLock textLock);

		protected abstract WriteLock GetTextLock(SelectedPassages selectedPassages);

		/// <summary>
		/// Where the text stands in the verses of the passages, as selections in the verses' text: the text of their text runs
		/// without markers, a space where a paragraph starts or a note starts or ends (with <paramref name="onlyVerseText"/> only their
		/// Scripture text, without notes, headings and titles).
		/// With <paramref name="wordStart"/> a match starts a word, with <paramref name="wordEnd"/> it ends one.
		/// </summary>
		public IEnumerable<ScriptureSelection> Find(SelectedPassages passages, string text, bool matchCase, bool wordStart, bool wordEnd, bool onlyVerseText)
		{
			// Find is an iterator: nothing here runs, not even this assignment, until the results
			// are enumerated.
			_chosenPassages = passages;
			if (string.IsNullOrEmpty(text))
				yield break;
			CharacterCategorizer categorizer = _scrText.CharacterCategorizer;
			StringComparison comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			foreach (int bookNum in passages.SelectedBookNumbers)
			{
				// A book chosen whole is read as chapter 0, which GetText takes as the whole book.
				foreach (int chapter in passages.SelectedChapters(bookNum) ?? new[] { 0 })
				{
					// Verse 0 for a whole book, verse 1 for a chapter.
					var vref = new VerseRef(bookNum, chapter, chapter == 0 ? 0 : 1, _scrText.Settings.Versification);
					List<UsfmToken> tokens = UsfmToken.Tokenize(_scrText.ScrStylesheet(bookNum), GetText(vref));
					// With onlyVerseText, only verse-text runs outside notes are kept; otherwise
					// every run but Other and Unspecified.
					var runs = ParatextTextToken.Make(_scrText, vref, tokens).Where(t => onlyVerseText ? t.TextType == TextType.VerseText && t.NoteMarker == null :
						t.TextType != TextType.Other && t.TextType != TextType.Unspecified);
					foreach (var verse in runs.GroupBy(t => t.VerseRef))
					{
						// A space goes between runs where a paragraph starts or the note changes,
						// so words from separate runs don't join: "In the" then a new paragraph
						// "beginning" gives "In the beginning". Trailing space is trimmed.
						string verseText = string.Concat(verse.Select((t, i) => (i > 0 && (t.IsParagraphStart || t.NoteMarker != verse.ElementAt(i - 1).NoteMarker) ? " " : "") +
							t.Text)).TrimEnd();
						// The search resumes one character past the last match's start, so
						// overlapping matches are found: "aa" in "aaa" at 0 and 1.
						for (int index = verseText.IndexOf(text, comparison); index >= 0; index = verseText.IndexOf(text, index + 1, comparison))
						{
							// The verse text's start or end counts as a word boundary. Otherwise
							// the neighbouring character must not be word-forming for the
							// project's categorizer.
							if (wordStart && index > 0 && categorizer.IsWordFormingCharacter(verseText[index - 1]) ||
								wordEnd && index + text.Length < verseText.Length && categorizer.IsWordFormingCharacter(verseText[index + text.Length]))
								continue;
							// The selection carries the matched text, its offset in the verse
							// text, and the text before and after it.
							yield return new ScriptureSelection(verse.Key, verseText.Substring(index, text.Length), index, verseText.Substring(0, index),
								verseText.Substring(index + text.Length));
						}
					}
				}
			}
		}
	}
}
