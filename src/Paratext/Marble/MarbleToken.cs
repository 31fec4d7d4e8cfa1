using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Paratext.Marble
{
	/// <summary>A piece of an enhanced resource's text: a marker, a piece of text, or a word linked to its source-language words.</summary>
	public class MarbleToken
	{
		public MarbleToken(MarbleTokenType type, string value)
		{
			Type = type;
			Value = value;
		}

		public MarbleTokenType Type { get; }

		/// <summary>The marker's style or number, the text, or a note's USX.</summary>
		public string Value { get; }

		/// <summary>A linked word's source words: their 14-digit references (BBBCCCVVV and the word's number), separated by ';'.</summary>
		public string TargetLinks { get; set; }

		/// <summary>The source-language words of a linked word.</summary>
		public string SourceText { get; set; }

		public string PartOfSpeech { get; set; }

		/// <summary>The whole phrase when a linked word is part of one whose words stand apart.</summary>
		public string PhraseText { get; set; }

		/// <summary>The verse the token stands in ("MAT 1:1"; verse 0 before a chapter's first verse).</summary>
		public string VerseReference { get; set; }

		/// <summary>A linked word's Strong's number (its strong attribute).</summary>
		public string StrongNumber { get; set; }
	}

	/// <summary>The tokens of a book or chapter of an enhanced resource.</summary>
	public class MarbleBookTokens
	{
		public MarbleBookTokens(List<MarbleToken> tokens)
		{
			Tokens = tokens;
		}

		public List<MarbleToken> Tokens { get; }
	}

	/// <summary>
	/// Reads the tokens of an enhanced resource's book from its USX: book, chapter and verse markers, paragraphs (para) and
	/// character styles (char) as start and end, notes as their USX, a ref's text, words linked to their source words
	/// (w, whose targetLinks attribute gives them, and strong its Strong's number) and text; each with the verse it stands in.
	/// </summary>
	public class MarbleDataParser
	{
		public MarbleDataParser(string usx)
		{
			// PreserveWhitespace keeps the whitespace between elements as text nodes, so the
			// spaces between words become PlainText tokens. Only the root's children are read; the
			// root element itself gives no token.
			Add(XElement.Parse(usx, LoadOptions.PreserveWhitespace).Nodes());
			// References are set in a second pass, in token order. A chapter marker resets the
			// verse to "0", and tokens before any book marker get an empty book.
			string book = "", chapter = "0", verse = "0";
			foreach (MarbleToken token in Tokens)
			{
				if (token.Type == MarbleTokenType.Book)
					book = token.Value;
				else if (token.Type == MarbleTokenType.Chapter)
					(chapter, verse) = (token.Value, "0");
				else if (token.Type == MarbleTokenType.Verse)
					verse = token.Value;
				// Marker tokens themselves get the reference after their own change, so the Verse
				// token for verse 3 reads "MAT 1:3".
				token.VerseReference = $"{book} {chapter}:{verse}";
			}
		}

		public List<MarbleToken> Tokens { get; } = new List<MarbleToken>();

		void Add(IEnumerable<XNode> nodes)
		{
			foreach (XNode node in nodes)
			{
				if (node is XText text)
				{
					Tokens.Add(new MarbleToken(MarbleTokenType.PlainText, text.Value));
					continue;
				}
				if (!(node is XElement element))
					continue;
				// Null when the element has no style attribute.
				string style = (string)element.Attribute("style");
				// Elements of any other name are dropped along with everything inside them.
				switch (element.Name.LocalName)
				{
					case "book":
						Tokens.Add(new MarbleToken(MarbleTokenType.Book, (string)element.Attribute("code")));
						break;
					case "chapter":
						Tokens.Add(new MarbleToken(MarbleTokenType.Chapter, (string)element.Attribute("number")));
						break;
					case "verse":
						Tokens.Add(new MarbleToken(MarbleTokenType.Verse, (string)element.Attribute("number")));
						break;
					case "para":
						Tokens.Add(new MarbleToken(MarbleTokenType.ParagraphStart, style));
						// Start and end tokens carry the same style so readers can pair them, and
						// nested elements nest their tokens between them.
						Add(element.Nodes());
						Tokens.Add(new MarbleToken(MarbleTokenType.ParagraphEnd, style));
						break;
					case "char":
						Tokens.Add(new MarbleToken(MarbleTokenType.CharacterStart, style));
						Add(element.Nodes());
						Tokens.Add(new MarbleToken(MarbleTokenType.CharacterEnd, style));
						break;
					case "note":
						// The note is kept as one token of its USX, so markers inside it never
						// move the verse reference.
						Tokens.Add(new MarbleToken(MarbleTokenType.Note, element.ToString(SaveOptions.DisableFormatting)));
						break;
					case "ref":
						// Only the ref's text is kept; its attributes are dropped.
						Tokens.Add(new MarbleToken(MarbleTokenType.Reference, element.Value));
						break;
					case "w":
						// A missing targetLinks attribute becomes "", while a missing strong
						// attribute leaves StrongNumber null.
						Tokens.Add(new MarbleToken(MarbleTokenType.TextLink, element.Value) { TargetLinks = (string)element.Attribute("targetLinks") ?? "",
							StrongNumber = (string)element.Attribute("strong") });
						break;
				}
			}
		}
	}
}
