using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PtxUtils;

namespace Paratext.Data
{
	public enum UsfmTokenType
	{
		Book,
		Chapter,
		Verse,
		Text,
		Paragraph,
		Character,
		Note,
		End,
		Milestone,
		MilestoneEnd,
		Unknown
	}

	/// <summary>The set of USFM attribute names (lemma, strong, gloss, src, sid, who...).</summary>
	public sealed class AttributeName
	{
		private AttributeName()
		{
		}
	}

	/// <summary>One name="value" attribute of a \w-like marker or of a milestone.</summary>
	public class UsfmAttribute
	{
		public UsfmAttribute(string name, string value)
		{
			Name = new Enum<AttributeName>(name);
			Value = value;
		}

		public Enum<AttributeName> Name { get; }
		public string Value { get; }
	}

	/// <summary>
	/// One piece of USFM: a marker (with its number, caller or attributes) or a run of text. The text of a
	/// marker's attributes ("|lemma=\"x\"") is kept on both the marker and its end marker.
	/// </summary>
	public class UsfmToken
	{
		/// <summary>
		/// Matches each name="value" pair. A name may hold letters, digits, "_" and "-", and a
		/// value may not hold a quote. For example, lemma="x" strong="H1" gives two matches.
		/// </summary>
		private static readonly Regex _attributeRegex = new Regex(@"([\w-]+)\s*=\s*""([^""]*)""");

		public UsfmToken(UsfmTokenType type, string marker, string text, string endMarker, string data = null)
		{
			Type = type;
			Marker = marker;
			Text = text;
			EndMarker = endMarker;
			Data = data;
		}

		/// <summary>A copy of a token, for tokens that carry more (a difference's).</summary>
		protected UsfmToken(UsfmToken token)
			: this(token.Type, token.Marker, token.Text, token.EndMarker, token.Data)
		{
			// The attribute list is shared with the copied token, not duplicated, so a change made
			// through one token shows in the other.
			Attributes = token.Attributes;
			AttributesUsfm = token.AttributesUsfm;
		}

		public UsfmTokenType Type { get; }
		/// <summary>The marker without its backslash ("p", "+nd", "nd*"), null for text.</summary>
		public string Marker { get; }
		/// <summary>The end marker that closes this one ("+nd*", "f*"), null when it has none.</summary>
		public string EndMarker { get; }
		/// <summary>The text of a text token (the rest of a book's \id line is a text token too).</summary>
		public string Text { get; }
		/// <summary>The book code, chapter or verse number, or note caller.</summary>
		public string Data { get; }
		/// <summary>The attributes of a \w-like marker, a \fig or a milestone, or null.</summary>
		public List<UsfmAttribute> Attributes { get; private set; }
		/// <summary>The marker without the "+" of nesting.</summary>
		public string NestlessMarker => Marker?.TrimStart('+');

		/// <summary>The attributes as written in USFM, after the "|".</summary>
		internal string AttributesUsfm { get; private set; }

		/// <summary>Whether this token begins a new line in normalized USFM.</summary>
		private bool StartsLine => Type == UsfmTokenType.Book || Type == UsfmTokenType.Chapter ||
			Type == UsfmTokenType.Paragraph || Type == UsfmTokenType.Verse;

		public override string ToString() => ToUsfm();

		/// <summary>This token as USFM, after a newline if <paramref name="includeNewLine"/> and it begins a line;
		/// a marker that text may follow ends with its space if <paramref name="addSpace"/>.</summary>
		public string ToUsfm(bool includeNewLine = false, bool addSpace = false)
		{
			if (Type == UsfmTokenType.Text)
				return Text;
			var sb = new StringBuilder();
			if (includeNewLine && StartsLine)
				sb.Append('\n');
			// An end token writes the attributes just before its backslash, as in "\w
			// grace|lemma="x"\w*". The start marker never writes them.
			if (Type == UsfmTokenType.End && AttributesUsfm != null)
				sb.Append('|').Append(AttributesUsfm);
			sb.Append('\\').Append(Marker);
			if (Type == UsfmTokenType.Milestone || Type == UsfmTokenType.MilestoneEnd)
			{
				if (AttributesUsfm != null)
					sb.Append(" |").Append(AttributesUsfm);
				return sb.Append("\\*").ToString();
			}
			if (Data != null)
				sb.Append(' ').Append(Data);
			// End markers get no space, because a space after "\nd*" would read back as text.
			if (addSpace && Type != UsfmTokenType.End)
				sb.Append(' ');
			return sb.ToString();
		}

		/// <summary>Tokens back to USFM, markers that begin a line on their own line.</summary>
		public static string ToUsfm(IEnumerable<UsfmToken> tokens)
		{
			var sb = new StringBuilder();
			List<UsfmToken> list = tokens.ToList();
			for (int i = 0; i < list.Count; i++)
			{
				UsfmToken token = list[i];
				// The space written after the previous marker is dropped before the newline. No
				// newline is added when the output is already at a line's start.
				if (token.StartsLine && sb.Length > 0)
				{
					if (sb[sb.Length - 1] == ' ')
						sb.Length--;
					if (sb.Length > 0 && sb[sb.Length - 1] != '\n')
						sb.Append('\n');
				}
				// A space is written after a marker only when the next token stays on the same
				// line, e.g. "\v 1 " before the verse's text.
				bool nextIsText = i + 1 < list.Count && !list[i + 1].StartsLine;
				sb.Append(token.ToUsfm(false, nextIsText));
			}
			return sb.ToString();
		}

		/// <summary>Splits USFM of a book of a project into tokens with the book's stylesheet.</summary>
		public static List<UsfmToken> Tokenize(ScrText scrText, int bookNum, string usfm) => Tokenize(scrText.ScrStylesheet(bookNum), usfm);

		public static List<UsfmToken> Tokenize(ScrStylesheet stylesheet, string usfm)
		{
			return Tokenize(stylesheet, usfm, false);
		}

		/// <summary>
		/// Splits USFM into tokens. The space (or newline) after a marker, its number or caller ends the marker and
		/// is not kept. Unless <paramref name="preserveWhitespace"/>, runs of whitespace in text become one space,
		/// and whitespace at the start and end of a paragraph goes.
		/// </summary>
		public static List<UsfmToken> Tokenize(ScrStylesheet stylesheet, string usfm, bool preserveWhitespace)
		{
			var tokens = new List<UsfmToken>();
			var openCharacters = new List<UsfmToken>();
			int pos = 0;
			while (pos < usfm.Length)
			{
				if (usfm[pos] != '\\')
				{
					int next = usfm.IndexOf('\\', pos);
					if (next < 0)
						next = usfm.Length;
					tokens.Add(new UsfmToken(UsfmTokenType.Text, null, usfm.Substring(pos, next - pos), null));
					pos = next;
					continue;
				}
				int end = pos + 1;
				// A marker's name ends at whitespace, a backslash, "*" or "|".
				while (end < usfm.Length && !char.IsWhiteSpace(usfm[end]) && "\\*|".IndexOf(usfm[end]) < 0)
					end++;
				string marker = usfm.Substring(pos + 1, end - pos - 1);
				// A "*" right after the name makes this an end marker, e.g. "\nd*" gives "nd*".
				if (end < usfm.Length && usfm[end] == '*')
				{
					pos = end + 1;
					tokens.Add(MakeEnd(stylesheet, tokens, openCharacters, marker + "*"));
					continue;
				}
				ScrTag tag = stylesheet.GetTag(marker);
				// An unknown marker ending "-s" or "-e" is taken as a milestone too.
				bool milestone = tag.StyleType == ScrStyleType.Milestone || tag.StyleType == ScrStyleType.MilestoneEnd ||
					tag.StyleType == ScrStyleType.Unknown && (marker.EndsWith("-s") || marker.EndsWith("-e"));
				int close = usfm.IndexOf('\\', end);
				// This is a milestone only when the next backslash starts "\*". Otherwise the
				// marker is read as an ordinary one. For "\qt-s |sid="a"\*" the attributes are
				// "sid="a"", with the spaces and "|" stripped.
				if (milestone && close >= 0 && close + 1 < usfm.Length && usfm[close + 1] == '*')
				{
					var token = new UsfmToken(marker.EndsWith("-e") || tag.StyleType == ScrStyleType.MilestoneEnd ?
						UsfmTokenType.MilestoneEnd : UsfmTokenType.Milestone, marker, null, null);
					token.SetAttributes(tag, usfm.Substring(end, close - end).Trim().TrimStart('|').Trim());
					tokens.Add(token);
					pos = close + 2;
					continue;
				}
				pos = SkipOneSpace(usfm, end);
				// \id, \c and \v get their types by name, whatever the stylesheet says.
				UsfmTokenType type = marker == "id" ? UsfmTokenType.Book : marker == "c" ? UsfmTokenType.Chapter :
					marker == "v" ? UsfmTokenType.Verse : tag.StyleType switch
					{
						ScrStyleType.Paragraph => UsfmTokenType.Paragraph,
						ScrStyleType.Character => UsfmTokenType.Character,
						ScrStyleType.Note => UsfmTokenType.Note,
						_ => UsfmTokenType.Unknown
					};
				string data = null;
				// These take one word of data. For "\v 1 In" the data is "1" and reading resumes
				// at "In".
				if (type == UsfmTokenType.Book || type == UsfmTokenType.Chapter || type == UsfmTokenType.Verse || type == UsfmTokenType.Note)
				{
					int dataEnd = pos;
					while (dataEnd < usfm.Length && !char.IsWhiteSpace(usfm[dataEnd]) && usfm[dataEnd] != '\\')
						dataEnd++;
					data = usfm.Substring(pos, dataEnd - pos);
					pos = SkipOneSpace(usfm, dataEnd);
				}
				// A nested "+nd" closes with "+nd*". An unknown marker is taken to close with its
				// own name plus "*".
				string endMarker = tag.Endmarker != "" ? (marker.StartsWith("+") ? "+" : "") + tag.Endmarker :
					type == UsfmTokenType.Unknown ? marker + "*" : null;
				var startToken = new UsfmToken(type, marker, null, endMarker, data);
				tokens.Add(startToken);
				// Character and unknown markers stay open for a later end marker to find. A book,
				// chapter or paragraph closes them all, but a verse does not.
				if (type == UsfmTokenType.Character || type == UsfmTokenType.Unknown)
					openCharacters.Add(startToken);
				else if (startToken.StartsLine && type != UsfmTokenType.Verse)
					openCharacters.Clear();
			}
			return preserveWhitespace ? tokens : NormalizeWhitespace(tokens);
		}

		/// <summary>Tokenizes and writes back normalized USFM. (Right-to-left text and the project need
		/// nothing different here.)</summary>
		public static string NormalizeUsfm(ScrStylesheet stylesheet, string usfm, bool preserveWhitespace, bool rightToLeft, ScrText scrText)
		{
			return ToUsfm(Tokenize(stylesheet, usfm, preserveWhitespace));
		}

		/// <summary>The glosses of a ruby gloss attribute: one per base character, separated by ":".
		/// (The glosses are the same whether or not the view makes links of them.)</summary>
		public static string[] ParseRubyGlosses(string glossText, bool createLinks)
		{
			// Null or empty gives no glosses. "a: b" gives "a" and "b".
			if (string.IsNullOrEmpty(glossText))
				return new string[0];
			return glossText.Split(':').Select(g => g.Trim()).ToArray();
		}

		/// <summary>An end marker token; when it closes a marker that takes attributes, the "|..." at the end of the
		/// text before it becomes the attributes of both.</summary>
		private static UsfmToken MakeEnd(ScrStylesheet stylesheet, List<UsfmToken> tokens, List<UsfmToken> openCharacters, string endMarker)
		{
			var token = new UsfmToken(UsfmTokenType.End, endMarker, null, null);
			// The latest open marker this end closes is found. Any markers opened after it count
			// as closed too. With no match, a plain end token is returned.
			int open = openCharacters.FindLastIndex(t => t.EndMarker == endMarker);
			if (open < 0)
				return token;
			UsfmToken start = openCharacters[open];
			openCharacters.RemoveRange(open, openCharacters.Count - open);
			UsfmToken last = tokens[tokens.Count - 1];
			// Attributes come only from the text token right before the end marker, after its last
			// "|".
			int bar = last.Type == UsfmTokenType.Text ? last.Text.LastIndexOf('|') : -1;
			if (bar < 0 || start.Type != UsfmTokenType.Character)
				return token;
			string attributes = last.Text.Substring(bar + 1).Trim();
			// A \fig in the USFM 2 form (caption among six "|") keeps its text as it is.
			if (!attributes.Contains("=") && last.Text.Count(c => c == '|') > 1)
				return token;
			// The text is cut at the "|" so that the attributes are no longer shown as text.
			tokens[tokens.Count - 1] = new UsfmToken(UsfmTokenType.Text, null, last.Text.Substring(0, bar), null);
			start.AttributesUsfm = token.AttributesUsfm = attributes;
			start.Attributes = ParseAttributes(stylesheet.GetTag(start.Marker).DefaultAttribute, attributes);
			return token;
		}

		private void SetAttributes(ScrTag tag, string attributes)
		{
			if (attributes.Length == 0)
				return;
			AttributesUsfm = attributes;
			Attributes = ParseAttributes(tag.DefaultAttribute, attributes);
		}

		private static List<UsfmAttribute> ParseAttributes(string defaultAttribute, string attributes)
		{
			MatchCollection matches = _attributeRegex.Matches(attributes);
			// With no name="value" pair, the whole text becomes the value of the tag's default
			// attribute. For example, "\w grace|grace\w*" gives one such attribute.
			if (matches.Count == 0)
				return new List<UsfmAttribute> { new UsfmAttribute(defaultAttribute, attributes) };
			return matches.Cast<Match>().Select(m => new UsfmAttribute(m.Groups[1].Value, m.Groups[2].Value)).ToList();
		}

		private static int SkipOneSpace(string usfm, int pos)
		{
			// CR LF counts as a single space.
			if (pos < usfm.Length && usfm[pos] == '\r' && pos + 1 < usfm.Length && usfm[pos + 1] == '\n')
				return pos + 2;
			return pos < usfm.Length && char.IsWhiteSpace(usfm[pos]) ? pos + 1 : pos;
		}

		private static List<UsfmToken> NormalizeWhitespace(List<UsfmToken> tokens)
		{
			var result = new List<UsfmToken>(tokens.Count);
			for (int i = 0; i < tokens.Count; i++)
			{
				UsfmToken token = tokens[i];
				if (token.Type != UsfmTokenType.Text)
				{
					result.Add(token);
					continue;
				}
				// Only spaces, tabs, CR and LF collapse. Other whitespace stays as written.
				string text = Regex.Replace(token.Text, @"[ \t\r\n]+", " ");
				// Text at the start or end of a paragraph (next to a line-starting marker other
				// than \v) is trimmed.
				if (i == 0 || tokens[i - 1].StartsLine && tokens[i - 1].Type != UsfmTokenType.Verse)
					text = text.TrimStart(' ');
				if (i + 1 == tokens.Count || tokens[i + 1].StartsLine && tokens[i + 1].Type != UsfmTokenType.Verse)
					text = text.TrimEnd(' ');
				// Text that ends up empty is dropped, and unchanged text keeps its token.
				if (text.Length > 0)
					result.Add(text == token.Text ? token : new UsfmToken(UsfmTokenType.Text, null, text, null));
			}
			return result;
		}
	}
}
