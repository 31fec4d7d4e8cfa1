/*
 * Turns a list of diff tokens into a USX-style XmlDocument for showing one side of a USFM diff.
 * Tokens whose op is the dominant one are written as normal markup tagged with diffop and diffid
 * attributes. Tokens with the recessive op become empty "text" placeholders that carry their USFM
 * in a difftext attribute. Convert walks the tokens in order and treats the marker fields as the
 * set of open chapter, paragraph, note and character elements: each token first closes whatever it
 * ends, then opens its own element. GetCloseTag looks ahead to decide how a character or note
 * element will end.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Paratext.Data;
using Paratext.Data.UsfmDiff;

namespace Paratext.Base.UsfmDiff
{
	/// <summary>
	/// Class to communicate a diff to the UsfmEditForm.
	/// </summary>
	internal class DiffToXml
	{
		/// <summary>
		/// A non-null marker field means the matching element is open in xmlw, and the Close*
		/// methods rely on this. The end-marker fields are what End tokens and GetCloseTag compare
		/// against.
		/// </summary>
		private XmlWriter xmlw;
		private DiffTokenOps dominantOp;
		private DiffTokenOps recessiveOp;
		private string dominantOpName;
		private string recessiveOpName;
		private string chapMarker;
		private string paraMarker;
		private string noteMarker;
		private string charMarker;
		private string charEndMarker;
		private string noteEndMarker;

		/// <summary>
		/// With addDominant true, Add tokens get diffop="add" markup and Remove tokens become
		/// placeholders with diffop="remove". With false, the roles are swapped.
		/// </summary>
		public DiffToXml(bool addDominant)
		{
			dominantOp = addDominant ? DiffTokenOps.Add : DiffTokenOps.Remove;
			recessiveOp = addDominant ? DiffTokenOps.Remove : DiffTokenOps.Add;
			dominantOpName = addDominant ? "add" : "remove";
			recessiveOpName = addDominant ? "remove" : "add";
		}

		public XmlDocument ConvertToXmlDocument(List<DiffToken> diffTokens)
		{
			var xmlDoc = new XmlDocument();
			// The writer appends straight into xmlDoc, and it is disposed before the document is
			// returned so that all output has reached it.
			using (XmlWriter xmlw = xmlDoc.CreateNavigator().AppendChild())
			{
				Convert(diffTokens, xmlw);
				xmlw.Flush();
			}
			return xmlDoc;
		}

		private void Convert(List<DiffToken> diffTokens, XmlWriter xmlw)
		{
			this.xmlw = xmlw;
			chapMarker = null;
			paraMarker = null;
			noteEndMarker = null;
			noteMarker = null;
			charMarker = null;

			xmlw.WriteStartElement("usx");
			// Convert reads tokens[i] and diffTokens[i] together, so the two lists must keep the
			// same order and length.
			List<UsfmToken> tokens = new List<UsfmToken>(diffTokens.Count);
			foreach (var dt in diffTokens)
			{
				tokens.Add(dt);
			}

			for (int i = 0; i < tokens.Count; i++)
			{
				var token = tokens[i];
				var tokenOp = diffTokens[i].Op;
				// Recessive tokens never touch the open-element state. For example, a removed
				// paragraph marker in add-dominant mode leaves the current para open.
				if (tokenOp == recessiveOp)
				{
					xmlw.WriteStartElement("text");
					xmlw.WriteAttributeString("diffid", diffTokens[i].Id);
					xmlw.WriteAttributeString("diffop", recessiveOpName);
					xmlw.WriteAttributeString("difftext", token.ToUsfm(false, true));
					xmlw.WriteEndElement();
				}
				else
				{
					// An unknown marker counts as a paragraph only when no note is open and no
					// matching end marker lies ahead. Otherwise it is written as a char element.
					bool pseudoPara = false;
					// Use unknown markers as para markers for missing para styles.
					if (token.Type == UsfmTokenType.Unknown && noteMarker == null && GetCloseTag(diffTokens, i) == null)
					{
						pseudoPara = true;
					}

					// Elements are closed innermost first (char, note, para, chapter), so
					// XmlWriter end calls follow the nesting.
					switch (token.Type)
					{
					case UsfmTokenType.Book:
					case UsfmTokenType.Chapter:
						CloseCharStyle();
						CloseNoteStyle();
						CloseParaStyle();
						CloseChapStyle();
						break;
					case UsfmTokenType.Paragraph:
						CloseCharStyle();
						CloseNoteStyle();
						CloseParaStyle();
						break;
					case UsfmTokenType.Verse:
					case UsfmTokenType.Character:
						CloseCharStyle();
						break;
					case UsfmTokenType.Note:
						CloseCharStyle();
						CloseNoteStyle();
						break;
					case UsfmTokenType.End:
						// An End token that matches no open character or note is kept visible as
						// an empty "unmatched" element.
						if (token.Marker.Equals(charEndMarker))
							CloseCharStyle();
						else if (token.Marker.Equals(noteEndMarker))
						{
							CloseCharStyle();
							CloseNoteStyle();
						}
						else
						{
							xmlw.WriteStartElement("unmatched");
							xmlw.WriteAttributeString("marker", token.Marker);
							WriteDiffInfo(diffTokens[i]);
							xmlw.WriteEndElement();
						}
						break;
					case UsfmTokenType.Unknown:
						if (pseudoPara)
						{
							CloseCharStyle();
							CloseNoteStyle();
							CloseParaStyle();
						}
						else
							CloseCharStyle();
						break;
					}

					// Book and chapter both set chapMarker and stay open until the next book,
					// chapter or the end of input. Verses and milestones are written as empty
					// elements.
					switch (token.Type)
					{
					case UsfmTokenType.Book:
						chapMarker = token.Marker;
						xmlw.WriteStartElement("book");
						xmlw.WriteAttributeString("code", token.Data);
						xmlw.WriteAttributeString("style", token.Marker);
						WriteDiffInfo(diffTokens[i]);
						break;
					case UsfmTokenType.Chapter:
						chapMarker = token.Marker;
						xmlw.WriteStartElement("chapter");
						xmlw.WriteAttributeString("number", token.Data);
						xmlw.WriteAttributeString("style", token.Marker);
						WriteDiffInfo(diffTokens[i]);
						break;
					case UsfmTokenType.Verse:
						xmlw.WriteStartElement("verse");
						xmlw.WriteAttributeString("number", token.Data);
						xmlw.WriteAttributeString("style", token.Marker);
						WriteDiffInfo(diffTokens[i]);
						xmlw.WriteEndElement();
						break;
					case UsfmTokenType.Paragraph:
						paraMarker = token.Marker;
						xmlw.WriteStartElement("para");
						xmlw.WriteAttributeString("style", paraMarker);
						WriteDiffInfo(diffTokens[i]);
						break;
					case UsfmTokenType.Character:
						charMarker = token.Marker;
						charEndMarker = token.EndMarker;
						xmlw.WriteStartElement("char");
						xmlw.WriteAttributeString("style", charMarker);
						WriteDiffInfo(diffTokens[i]);
						// When the closing marker is itself dominant, its diff id is put on the
						// opening element. When that End token is reached later, it only closes
						// the element and writes nothing of its own.
						var closeTag = GetCloseTag(diffTokens, i);
						if (closeTag == null)
						{
							xmlw.WriteAttributeString("closed", "false");
						}
						else if (closeTag.Op == dominantOp)
						{
							xmlw.WriteAttributeString("closediffop", dominantOpName);
							xmlw.WriteAttributeString("closediffid", closeTag.Id);
						}
						break;
					case UsfmTokenType.Note:
						noteMarker = token.Marker;
						noteEndMarker = token.EndMarker;
						xmlw.WriteStartElement("note");
						xmlw.WriteAttributeString("style", noteMarker);
						xmlw.WriteAttributeString("caller", token.Data);
						WriteDiffInfo(diffTokens[i]);
						closeTag = GetCloseTag(diffTokens, i);
						if (closeTag == null)
						{
							xmlw.WriteAttributeString("closed", "false");
						}
						else if (closeTag.Op == dominantOp)
						{
							xmlw.WriteAttributeString("closediffop", dominantOpName);
							xmlw.WriteAttributeString("closediffid", closeTag.Id);
						}
						break;
					case UsfmTokenType.Unknown:
						if (pseudoPara)
						{
							paraMarker = token.Marker;
							xmlw.WriteStartElement("para");
							xmlw.WriteAttributeString("style", paraMarker);
							WriteDiffInfo(diffTokens[i]);
						}
						else
						{
							charMarker = token.Marker;
							charEndMarker = token.EndMarker;
							xmlw.WriteStartElement("char");
							xmlw.WriteAttributeString("style", charMarker);
							WriteDiffInfo(diffTokens[i]);
							var closeTag2 = GetCloseTag(diffTokens, i);
							if (closeTag2 == null)
							{
								xmlw.WriteAttributeString("closed", "false");
							}
							else if (closeTag2.Op == dominantOp)
							{
								xmlw.WriteAttributeString("closediffop", dominantOpName);
								xmlw.WriteAttributeString("closediffid", closeTag2.Id);
							}
						}
						// The status attribute goes onto whichever element, para or char, was just
						// opened.
						xmlw.WriteAttributeString("status", "unknown");
						break;
					case UsfmTokenType.Text:
						// Dominant text is wrapped so it can be highlighted, while unchanged text
						// is written as plain content of the open element.
						if (tokenOp == dominantOp)
						{
							xmlw.WriteStartElement("text");
							WriteDiffInfo(diffTokens[i]);
							xmlw.WriteString(token.Text);
							xmlw.WriteEndElement();
						}
						else
							xmlw.WriteString(token.Text);
						break;
					case UsfmTokenType.Milestone:
					case UsfmTokenType.MilestoneEnd:
						xmlw.WriteStartElement("ms");
						xmlw.WriteAttributeString("style", token.Marker);
						xmlw.WriteAttributeString("status", token.Type == UsfmTokenType.Milestone ? "start" : "end");
						// Each milestone attribute becomes an XML attribute named by its internal
						// name.
						if (token.Attributes != null)
						{
							foreach (var attr in token.Attributes)
							{
								xmlw.WriteAttributeString(attr.Name.InternalValue, attr.Value);
							}
						}
						WriteDiffInfo(diffTokens[i]);
						xmlw.WriteEndElement();
						break;
					}
				}
			}
			// Any elements still open after the last token are closed, and then the usx root is
			// closed.
			CloseCharStyle();
			CloseNoteStyle();
			CloseParaStyle();
			CloseChapStyle();
			xmlw.WriteEndElement();
		}

		/// <summary>
		/// Each Close* method ends at most one element and clears its marker, so repeated calls are
		/// harmless.
		/// </summary>
		private void CloseChapStyle()
		{
			if (chapMarker != null)
			{
				chapMarker = null;
				xmlw.WriteEndElement();
			}
		}

		private void CloseParaStyle()
		{
			if (paraMarker != null)
			{
				paraMarker = null;
				xmlw.WriteEndElement();
			}
		}

		private void CloseNoteStyle()
		{
			if (noteMarker != null)
			{
				noteMarker = null;
				// Clearing noteEndMarker matters because GetCloseTag uses it to decide whether a
				// character element ends with its note.
				noteEndMarker = null;
				xmlw.WriteEndElement();
			}
		}

		private void CloseCharStyle()
		{
			if (charMarker != null)
			{
				charMarker = null;
				charEndMarker = null;
				xmlw.WriteEndElement();
			}
		}

		/// <summary>
		/// Unchanged tokens get no diff attributes, so only dominant-side changes are marked.
		/// </summary>
		private void WriteDiffInfo(DiffToken diffToken)
		{
			if (diffToken.Op == dominantOp)
			{
				xmlw.WriteAttributeString("diffop", dominantOpName);
				xmlw.WriteAttributeString("diffid", diffToken.Id);
			}
		}

		/// <summary>
		/// Scans forward from index, skipping recessive tokens, for the End token that matches the
		/// element's EndMarker. It returns null as soon as a structural token appears or the list
		/// runs out. Any token type other than note, character or unknown throws.
		/// </summary>
		private DiffToken GetCloseTag(List<DiffToken> tokens, int index)
		{
			switch (tokens[index].Type)
			{
			case UsfmTokenType.Note:
				for (int i = index + 1; i < tokens.Count; i++)
				{
					// skip over reversed tags
					if (tokens[i].Op == recessiveOp)
						continue;

					switch (tokens[i].Type)
					{
					case UsfmTokenType.Book:
					case UsfmTokenType.Chapter:
					case UsfmTokenType.Verse:
					case UsfmTokenType.Paragraph:
					case UsfmTokenType.Note:
						// if we see any of these tokens first, then there is no close tag
						return null;
					case UsfmTokenType.End:
						if (tokens[i].Marker.Equals(tokens[index].EndMarker))
							return tokens[i];
						break;
					}
				}
				break;
			case UsfmTokenType.Character:
			case UsfmTokenType.Unknown:
				for (int i = index + 1; i < tokens.Count; i++)
				{
					// skip over reversed tags
					if (tokens[i].Op == recessiveOp)
						continue;
					switch (tokens[i].Type)
					{
					case UsfmTokenType.Book:
					case UsfmTokenType.Chapter:
					case UsfmTokenType.Verse:
					case UsfmTokenType.Paragraph:
					case UsfmTokenType.Character:
					case UsfmTokenType.Note:
					case UsfmTokenType.Unknown:
						// if we see any of these tokens first, then there is no close tag
						return null;
					case UsfmTokenType.End:
						// Inside an open note, reaching the note's end marker first means the
						// character element has no close tag of its own, so it is written with
						// closed="false".
						if (tokens[i].Marker == tokens[index].EndMarker)
							return tokens[i];
						// note end tags implicitly close character tags within the note
						if ((noteEndMarker != null) && (tokens[i].Marker == noteEndMarker))
							return null;
						break;
					}
				}
				break;

			default:
				throw new ArgumentException("Token not character or note");
			}
			return null;
		}
	}
}
