using System;
using System.Collections.Generic;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>What kind of text a token holds (from its markers' text types); PTLite's tokens are never formatting runs.</summary>
	public enum TextType
	{
		Unspecified,
		VerseText,
		NoteText,
		Title,
		Section,
		Other,
		NormalFormatting,
		MixedFormatting
	}

	/// <summary>Which of a book's data the checks need.</summary>
	[Flags]
	public enum CheckDataFormat
	{
		None = 0,
		BookUsfm = 1,
		UsfmTokens = 2,
		TextTokens = 4,
		/// <summary>
		/// Chapter and verse numbers come from the USFM tokens, so this is the same flag as
		/// UsfmTokens.
		/// </summary>
		ChapterVerse = UsfmTokens,
		UsxWithUsfmMarkers = BookUsfm | UsfmTokens | TextTokens
	}

	/// <summary>A run of text as the checks read it: its text, what kind of text it is and the markers it stands in.</summary>
	public interface ITextToken
	{
		string Text { get; }

		TextType TextType { get; }

		/// <summary>The marker of its paragraph.</summary>
		string ParaMarker { get; }

		/// <summary>The innermost character marker it stands in, or null.</summary>
		string CharMarker { get; }

		/// <summary>The marker of the note it stands in, or null.</summary>
		string NoteMarker { get; }

		/// <summary>True for the first text of a paragraph.</summary>
		bool IsParagraphStart { get; }
	}

	/// <summary>A run of a project's text, in its verse: where it starts in the verse's USFM (made from the tokens).</summary>
	public class ParatextTextToken : ITextToken
	{
		public string Text { get; set; }

		public TextType TextType { get; set; }

		public string ParaMarker { get; set; }

		public string CharMarker { get; set; }

		public string NoteMarker { get; set; }

		public bool IsParagraphStart { get; set; }

		public VerseRef VerseRef { get; set; }

		public int VerseOffset { get; set; }

		/// <summary>
		/// The text runs of a book's or chapter's USFM tokens, each with its verse (from chapter 1, or the reference's chapter, verse 0)
		/// and markers; its text type is that of its innermost marker that has one.
		/// </summary>
		public static List<ParatextTextToken> Make(ScrText scrText, VerseRef vref, List<UsfmToken> tokens)
		{
			var result = new List<ParatextTextToken>();
			ScrStylesheet stylesheet = scrText.ScrStylesheet(vref.BookNum);
			// Chapter 0 becomes 1. Text before the first verse marker gets verse 0.
			var verse = new VerseRef(vref.BookNum, Math.Max(1, vref.ChapterNum), 0, scrText.Settings.Versification);
			var characters = new List<UsfmToken>();
			string para = null, note = null;
			bool paraStart = false;
			int offset = 0;
			foreach (UsfmToken token in tokens)
			{
				switch (token.Type)
				{
					case UsfmTokenType.Chapter:
						// A new chapter starts at verse 0, and the offset is reset.
						verse.Chapter = token.Data;
						verse.VerseNum = 0;
						offset = 0;
						break;
					case UsfmTokenType.Verse:
						verse.Verse = token.Data;
						offset = 0;
						break;
					case UsfmTokenType.Book:
					case UsfmTokenType.Paragraph:
						// A paragraph or book marker ends any open note and character markers.
						para = token.Marker;
						note = null;
						characters.Clear();
						paraStart = true;
						break;
					case UsfmTokenType.Note:
						note = token.Marker;
						break;
					case UsfmTokenType.Character:
					case UsfmTokenType.Unknown:
						characters.Add(token);
						break;
					case UsfmTokenType.End:
						// A note's end also closes the character markers opened inside it.
						if (note != null && token.Marker == note + "*")
						{
							note = null;
							characters.Clear();
						}
						else
							characters.Remove(characters.LastOrDefault(c => c.EndMarker == token.Marker));
						break;
					case UsfmTokenType.Text:
						string charMarker = characters.LastOrDefault()?.NestlessMarker;
						// The innermost marker with a specified text type wins: character, then
						// note, then paragraph.
						ScrTextType type = new[] { charMarker, note, para }.Where(m => m != null).Select(m => stylesheet.GetTag(m).TextType)
							.FirstOrDefault(t => t != ScrTextType.Unspecified);
						result.Add(new ParatextTextToken
						{
							Text = token.Text,
							TextType = type == ScrTextType.VerseText ? TextType.VerseText : type == ScrTextType.NoteText ? TextType.NoteText :
								type == ScrTextType.Title ? TextType.Title : type == ScrTextType.Section ? TextType.Section :
								type == ScrTextType.Unspecified ? TextType.Unspecified : TextType.Other,
							ParaMarker = para,
							CharMarker = charMarker,
							NoteMarker = note,
							IsParagraphStart = paraStart,
							VerseRef = verse,
							VerseOffset = offset,
						});
						// Only the first text after a paragraph marker is its start.
						paraStart = false;
						break;
				}
				// Every token is counted, the verse marker included, so offsets are measured from
				// the start of the verse marker's USFM.
				offset += token.ToUsfm().Length;
			}
			return result;
		}
	}
}
