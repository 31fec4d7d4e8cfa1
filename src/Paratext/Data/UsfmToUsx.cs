using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Paratext.Data
{
	/// <summary>
	/// Converts USFM tokens to USX 3.0: &lt;book&gt;, &lt;chapter&gt; and &lt;verse&gt; start and end milestones
	/// (sid/eid), &lt;para&gt;, &lt;char&gt; (nested for "+" markers, closed="false" when USFM leaves them
	/// open), &lt;note&gt;, &lt;ms&gt; and &lt;figure&gt;; \ca, \cp, \va and \vp become attributes of their
	/// chapter or verse. Markers the stylesheet doesn't know get status="unknown".
	/// </summary>
	public static class UsfmToUsx
	{
		/// <summary>Writes the USX of <paramref name="tokens"/> to <paramref name="writer"/>: a whole &lt;usx&gt;
		/// document, or only its content when <paramref name="fragment"/>. <paramref name="bookId"/> names the book
		/// for sid/eid when the USFM has no \id (null: only an \id names it, and without one there are none).</summary>
		public static void ConvertToXmlWriter(ScrStylesheet stylesheet, List<UsfmToken> tokens, XmlWriter writer, bool fragment, string bookId)
		{
			XElement usx = new Converter(stylesheet, tokens, bookId).Convert();
			if (!fragment)
				usx.WriteTo(writer);
			else
				foreach (XNode node in usx.Nodes())
					node.WriteTo(writer);
		}

		private class Converter
		{
			private readonly ScrStylesheet _stylesheet;
			private readonly List<UsfmToken> _tokens;
			private readonly XElement _usx = new XElement("usx", new XAttribute("version", "3.0"));
			// The open elements, outermost first, with the end marker that closes each (null for paragraphs).
			private readonly List<(XElement Element, string EndMarker)> _open = new List<(XElement, string)>();
			private string _book;
			private string _chapter;
			private string _verse;
			// The paragraph (or the document) where the open verse's content last went: its eid goes there.
			private XElement _verseEndParent;

			public Converter(ScrStylesheet stylesheet, List<UsfmToken> tokens, string bookId)
			{
				_stylesheet = stylesheet;
				_tokens = tokens;
				_book = bookId;
			}

			private XElement Current => _open.Count > 0 ? _open[_open.Count - 1].Element : _usx;

			private XElement ParagraphLevel => _open.Count > 0 && IsParagraph(_open[0].Element) ? _open[0].Element : _usx;

			public XElement Convert()
			{
				for (int i = 0; i < _tokens.Count; i++)
				{
					UsfmToken token = _tokens[i];
					switch (token.Type)
					{
						case UsfmTokenType.Book:
							// Order matters: the verse eid goes into its paragraph while that
							// paragraph is still open, and the chapter eid goes after everything
							// else.
							CloseVerse();
							CloseAll();
							CloseChapter();
							// From an \id on, the book it names replaces bookId.
							_book = token.Data;
							Open(new XElement("book", new XAttribute("code", token.Data), new XAttribute("style", token.Marker)), null);
							break;
						case UsfmTokenType.Chapter:
							CloseVerse();
							CloseAll();
							CloseChapter();
							_chapter = token.Data;
							var chapter = new XElement("chapter", new XAttribute("number", token.Data), new XAttribute("style", token.Marker));
							// \ca right after the chapter, optionally after a space, becomes
							// altnumber; a null value adds no attribute.
							chapter.SetAttributeValue("altnumber", TakeCharacter(ref i, "ca"));
							// \cp followed by text becomes pubnumber, and both tokens are skipped.
							if (i + 2 < _tokens.Count && _tokens[i + 1].Type == UsfmTokenType.Paragraph && _tokens[i + 1].Marker == "cp" &&
								_tokens[i + 2].Type == UsfmTokenType.Text)
							{
								chapter.SetAttributeValue("pubnumber", _tokens[i + 2].Text.Trim());
								i += 2;
							}
							// Without a book name, chapters and verses get no sid or eid.
							if (_book != null)
								chapter.SetAttributeValue("sid", _book + " " + _chapter);
							// Chapters go at document level, never inside a paragraph; nothing is
							// left open.
							_usx.Add(chapter);
							break;
						case UsfmTokenType.Verse:
							// A verse closes open characters and notes but not its paragraph, so a
							// verse can start mid-paragraph.
							CloseCharactersAndNotes();
							CloseVerse();
							_verse = token.Data;
							var verse = new XElement("verse", new XAttribute("number", token.Data), new XAttribute("style", token.Marker));
							verse.SetAttributeValue("altnumber", TakeCharacter(ref i, "va"));
							verse.SetAttributeValue("pubnumber", TakeCharacter(ref i, "vp"));
							verse.SetAttributeValue("sid", VerseId());
							Add(verse);
							break;
						case UsfmTokenType.Paragraph:
							// A verse-text paragraph carries the open verse on; any other
							// paragraph type ends it.
							if (_stylesheet.GetTag(token.Marker).TextType != ScrTextType.VerseText)
								CloseVerse();
							CloseAll();
							Open(new XElement("para", new XAttribute("style", token.Marker)), null);
							break;
						case UsfmTokenType.Character:
							// A "+" marker nests in the open character; any other marker closes
							// the open characters first.
							if (!token.Marker.StartsWith("+"))
								CloseCharacters();
							bool figure = token.Marker == "fig";
							var character = new XElement(figure ? "figure" : "char", new XAttribute("style", token.NestlessMarker));
							// Attributes with an empty name are dropped. A figure's src becomes
							// file, which keeps it out of the USFM 2 reading at the end.
							foreach (UsfmAttribute attribute in token.Attributes ?? new List<UsfmAttribute>())
								if (attribute.Name.InternalValue != "")
									character.SetAttributeValue(figure && attribute.Name.InternalValue == "src" ? "file" : attribute.Name.InternalValue, attribute.Value);
							Open(character, token.EndMarker);
							break;
						case UsfmTokenType.Note:
							Open(new XElement("note", new XAttribute("caller", token.Data), new XAttribute("style", token.Marker)), token.EndMarker);
							break;
						case UsfmTokenType.End:
							// Finds the innermost open element with this end marker, ignoring "+".
							// Elements inside it close as unterminated, and it closes without
							// closed="false".
							int open = _open.FindLastIndex(o => o.EndMarker?.TrimStart('+') == token.Marker.TrimStart('+'));
							if (open >= 0)
							{
								CloseTo(open + 1);
								_open.RemoveAt(open);
							}
							else
								Add(new XElement("unmatched", new XAttribute("marker", token.Marker)));
							break;
						case UsfmTokenType.Milestone:
						case UsfmTokenType.MilestoneEnd:
							var milestone = new XElement("ms", new XAttribute("style", token.Marker));
							foreach (UsfmAttribute attribute in token.Attributes ?? new List<UsfmAttribute>())
								if (attribute.Name.InternalValue != "")
									milestone.SetAttributeValue(attribute.Name.InternalValue, attribute.Value);
							Add(milestone);
							break;
						case UsfmTokenType.Text:
							// Only non-blank text counts as verse content; whitespace goes in
							// without moving the verse end.
							if (token.Text.Trim().Length > 0)
								Add(new XText(token.Text));
							else
								Current.Add(token.Text);
							break;
						case UsfmTokenType.Unknown:
							// Unknown markers closed later in the paragraph are characters, others paragraphs.
							bool closed = _tokens.Skip(i + 1).TakeWhile(t => t.Type != UsfmTokenType.Paragraph &&
								t.Type != UsfmTokenType.Chapter && t.Type != UsfmTokenType.Book).Any(t => t.Type == UsfmTokenType.End && t.Marker == token.EndMarker);
							var unknown = new XElement(closed ? "char" : "para", new XAttribute("style", token.NestlessMarker), new XAttribute("status", "unknown"));
							if (!closed)
								CloseAll();
							Open(unknown, closed ? token.EndMarker : null);
							break;
					}
				}
				// The end of the tokens closes everything, as a new book would.
				CloseVerse();
				CloseAll();
				CloseChapter();
				// Only figures without a file attribute are read as USFM 2.
				foreach (XElement figure in _usx.Descendants("figure").Where(f => f.Attribute("file") == null))
					ReadUsfm2Figure(figure);
				return _usx;
			}

			/// <summary>The text of "\marker text\marker*" right after token <paramref name="i"/> (or after a space),
			/// which then moves past it; null when it isn't there.</summary>
			private string TakeCharacter(ref int i, string marker)
			{
				// Skips one whitespace-only text token between the number and the marker.
				int j = i + 1 < _tokens.Count && _tokens[i + 1].Type == UsfmTokenType.Text && _tokens[i + 1].Text.Trim() == "" ? i + 2 : i + 1;
				if (j + 2 < _tokens.Count && _tokens[j].Type == UsfmTokenType.Character && _tokens[j].Marker == marker &&
					_tokens[j + 1].Type == UsfmTokenType.Text && _tokens[j + 2].Type == UsfmTokenType.End && _tokens[j + 2].Marker == marker + "*")
				{
					// i ends on the end marker, and the caller's loop steps past it.
					i = j + 2;
					return _tokens[j + 1].Text.Trim();
				}
				return null;
			}

			private string VerseId() => _book != null && _chapter != null ? _book + " " + _chapter + ":" + _verse : null;

			private static bool IsParagraph(XElement element) => element.Name == "para" || element.Name == "book";

			/// <summary>Adds content to the open element; content of a verse moves its end to this paragraph.</summary>
			private void Add(XNode node)
			{
				Current.Add(node);
				// Only while a verse is open; content outside verses moves no eid.
				if (_verse != null)
					_verseEndParent = ParagraphLevel;
			}

			private void Open(XElement element, string endMarker)
			{
				// Paragraphs and books always go at document level; other elements go inside the
				// current one.
				if (IsParagraph(element))
					_usx.Add(element);
				else
					Add(element);
				_open.Add((element, endMarker));
			}

			/// <summary>Closes the open elements from <paramref name="count"/> on; those that USFM should have closed
			/// with an end marker are marked closed="false".</summary>
			private void CloseTo(int count)
			{
				for (int i = _open.Count - 1; i >= count; i--)
				{
					// Paragraphs have no end marker, so they never get closed="false".
					if (_open[i].EndMarker != null)
						_open[i].Element.SetAttributeValue("closed", "false");
					_open.RemoveAt(i);
				}
			}

			private void CloseAll() => CloseTo(0);

			/// <summary>
			/// Keeps a paragraph open; when there is none, closes everything.
			/// </summary>
			private void CloseCharactersAndNotes() => CloseTo(_open.Count > 0 && IsParagraph(_open[0].Element) ? 1 : 0);

			private void CloseCharacters()
			{
				int count = _open.Count;
				// Closes only the run of char and figure elements at the top, so a note around
				// them stays open.
				while (count > 0 && _open[count - 1].Element.Name == "char" || count > 0 && _open[count - 1].Element.Name == "figure")
					count--;
				CloseTo(count);
			}

			private void CloseVerse()
			{
				if (_verse == null)
					return;
				// A verse without book or chapter gets no eid, as it got no sid.
				if (VerseId() != null)
					(_verseEndParent ?? _usx).Add(new XElement("verse", new XAttribute("eid", VerseId())));
				_verse = null;
				_verseEndParent = null;
			}

			private void CloseChapter()
			{
				if (_chapter != null && _book != null)
					_usx.Add(new XElement("chapter", new XAttribute("eid", _book + " " + _chapter)));
				_chapter = null;
			}

			/// <summary>A USFM 2 figure, "DESC|FILE|SIZE|LOC|COPY|CAPTION|REF", as USX 3 attributes and caption.</summary>
			private static void ReadUsfm2Figure(XElement figure)
			{
				string[] parts = figure.Value.Split('|');
				// Any other number of parts leaves the figure as it is.
				if (parts.Length != 7)
					return;
				figure.RemoveNodes();
				// The caption (part 5) becomes content, not an attribute; blank parts add no
				// attribute.
				string[] names = { "alt", "file", "size", "loc", "copy", null, "ref" };
				for (int p = 0; p < names.Length; p++)
					if (names[p] != null && parts[p].Trim() != "")
						figure.SetAttributeValue(names[p], parts[p].Trim());
				// The caption is kept untrimmed.
				figure.Add(parts[5]);
			}
		}
	}
}
