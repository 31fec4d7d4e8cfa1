using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PtxUtils;

namespace Paratext.Data
{
	/// <summary>What kind of USFM marker a style is (the .sty file's \StyleType).</summary>
	public enum ScrStyleType
	{
		/// <summary>
		/// Unknown is the default, so a marker without \StyleType, or one the stylesheet lacks (see
		/// GetTag), is Unknown, and TagValidator lets it stand anywhere.
		/// </summary>
		Unknown,
		Paragraph,
		Character,
		Note,
		Milestone,
		MilestoneEnd,
		Deleted,
		Unfiltered
	}

	/// <summary>What kind of text a style holds (the .sty file's \TextType).</summary>
	public enum ScrTextType
	{
		Unspecified,
		Title,
		Section,
		VerseText,
		NoteText,
		Other,
		BackTranslation,
		ChapterNumber,
		VerseNumber
	}

	/// <summary>The .sty file's \TextProperties words (a word "xyz" sets scrXyz).</summary>
	[Flags]
	public enum TextProperties
	{
		scrNone = 0,
		scrParagraph = 1,
		scrPublishable = 2,
		scrVernacular = 4,
		scrPoetic = 8,
		scrNote = 16,
		scrCrossReference = 32,
		scrNonpublishable = 64,
		scrNonvernacular = 128,
		scrDoNotHyphen13 = 1 << 13
	}

	/// <summary>A paragraph's alignment (the .sty file's \Justification: Left, Center, Right, Both).</summary>
	public enum ScrJustificationType
	{
		/// <summary>
		/// JUSTIFY_LEFT is the default and what any unrecognised \Justification gives.
		/// </summary>
		JUSTIFY_LEFT,
		JUSTIFY_CENTER,
		JUSTIFY_RIGHT,
		JUSTIFY_BLOCK
	}

	/// <summary>One marker of a stylesheet with its properties.</summary>
	public class ScrTag
	{
		public ScrTag(string marker)
		{
			// A null marker becomes "", so Marker and ToString never give null.
			Marker = marker ?? "";
		}

		public string Marker { get; }
		/// <summary>The end marker with its star ("nd*"), or "" when the style has none.</summary>
		public string Endmarker { get; set; } = "";
		public string Name { get; set; } = "";
		public string Description { get; set; } = "";
		public ScrStyleType StyleType { get; set; }
		public ScrTextType TextType { get; set; }
		public TextProperties TextProperties { get; set; }
		/// <summary>The markers this one may occur under (empty: anywhere).</summary>
		public List<string> OccursUnderList { get; } = new List<string>();
		/// <summary>The attributes a \w-like style takes ("?" marks an optional one).</summary>
		public List<string> Attributes { get; } = new List<string>();
		/// <summary>The attribute that "|value" without a name sets, or "".</summary>
		public string DefaultAttribute { get; set; } = "";
		/// <summary>The element name that XML output uses instead of the marker, or "".</summary>
		public string XMLTag { get; set; } = "";
		public string Fontname { get; set; } = "";
		/// <summary>Font size in points (0: the text's default size).</summary>
		public int FontSize { get; set; }
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		public bool Underline { get; set; }
		public bool SmallCaps { get; set; }
		public bool Superscript { get; set; }
		public bool Subscript { get; set; }
		/// <summary>
		/// Black and fully opaque until \Color sets it.
		/// </summary>
		public RgbColor Color { get; set; } = new RgbColor(0, 0, 0, 255);
		public ScrJustificationType JustificationType { get; set; }
		/// <summary>Space before and after the paragraph, in points.</summary>
		public int SpaceBefore { get; set; }
		public int SpaceAfter { get; set; }
		/// <summary>Margins and first-line indent in thousandths of an inch.</summary>
		public int LeftMargin { get; set; }
		public int RightMargin { get; set; }
		public int FirstLineIndent { get; set; }
		/// <summary>0 single, 1 one and a half, 2 double.</summary>
		public int LineSpacing { get; set; }

		public override string ToString() => Marker;
	}

	/// <summary>
	/// The USFM markers a project uses and how they look, read from a .sty file: each "\Marker m" line starts a
	/// marker, and the "\Key value" lines after it set its properties.
	/// </summary>
	public class ScrStylesheet
	{
		/// <summary>
		/// Guards _default, which Default builds and may replace from any thread.
		/// </summary>
		private static readonly object _defaultLock = new object();
		private static ScrStylesheet _default;
		private readonly Dictionary<string, ScrTag> _tags = new Dictionary<string, ScrTag>();

		/// <summary>Loads the stylesheet at <paramref name="path"/>, then the markers of
		/// <paramref name="customPath"/> (a project's custom.sty) over it when that file exists.</summary>
		public ScrStylesheet(string path, string customPath = null)
		{
			Path = path;
			Load(path);
			if (customPath != null && File.Exists(customPath))
				Load(customPath);
		}

		/// <summary>The folder of the shipped usfm.sty (the app sets it to its paratext assets folder).</summary>
		public static string DefaultStylesheetDirectory { get; set; }

		/// <summary>The shipped usfm.sty in <see cref="DefaultStylesheetDirectory"/>.</summary>
		public static ScrStylesheet Default
		{
			get
			{
				string path = System.IO.Path.Combine(DefaultStylesheetDirectory ?? "", "usfm.sty");
				lock (_defaultLock)
				{
					// Built again whenever DefaultStylesheetDirectory has changed since the last
					// build. A null directory looks for usfm.sty relative to the current folder.
					if (_default == null || _default.Path != path)
						_default = new ScrStylesheet(path);
					return _default;
				}
			}
		}

		public string Path { get; }

		public IEnumerable<ScrTag> Tags => _tags.Values;

		/// <summary>The tag of a marker ("+" of a nested marker ignored); an unknown marker gets a new tag of
		/// style type Unknown that may occur anywhere.</summary>
		public ScrTag GetTag(string marker)
		{
			marker = (marker ?? "").TrimStart('+');
			// An unknown marker's tag is new on each call and never stored, so what is set on it
			// is not kept.
			return _tags.TryGetValue(marker, out ScrTag tag) ? tag : new ScrTag(marker);
		}

		/// <summary>The marker of a table cell that spans <paramref name="colspan"/> columns from
		/// <paramref name="baseMarker"/> ("tc2", "3" gives "tc2-4").</summary>
		public static string RangeMarker(string baseMarker, string colspan)
		{
			// digits is where the trailing digits begin: for "tc2" it is 2.
			int digits = baseMarker.Length - baseMarker.Reverse().TakeWhile(char.IsDigit).Count();
			// A colspan that isn't a number or is 1 or less, or a marker with no trailing number,
			// leaves the marker as it is: ("tc2", "1") gives "tc2".
			if (!int.TryParse(colspan, out int span) || span <= 1 || digits == baseMarker.Length)
				return baseMarker;
			int first = int.Parse(baseMarker.Substring(digits), CultureInfo.InvariantCulture);
			return baseMarker + "-" + (first + span - 1);
		}

		private void Load(string path)
		{
			ScrTag tag = null;
			// Lines not starting with a backslash, blank ones among them, are skipped.
			foreach (string rawLine in File.ReadLines(path))
			{
				string line = rawLine.Trim();
				if (!line.StartsWith("\\"))
					continue;
				int space = line.IndexOfAny(new[] { ' ', '\t' });
				// Keys are matched without case, so \StyleType and \styletype are alike. A key
				// with nothing after it has value "".
				string key = (space < 0 ? line.Substring(1) : line.Substring(1, space - 1)).ToLowerInvariant();
				string value = space < 0 ? "" : line.Substring(space + 1).Trim();
				// Lines before the first \Marker have no tag to set and are ignored.
				if (key == "marker")
				{
					tag = new ScrTag(value);
					// A marker already read is replaced whole, not merged. A marker in custom.sty
					// keeps only the properties custom.sty gives it; the rest go back to their
					// defaults.
					_tags[value] = tag;
				}
				else if (tag != null)
					SetProperty(tag, key, value);
			}
		}

		private static void SetProperty(ScrTag tag, string key, string value)
		{
			string[] words = value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			// Only "-" and "false" (any case) turn a flag off; "\Bold" with no value, or even
			// "no", turns it on.
			bool flag = value != "-" && !value.Equals("false", StringComparison.OrdinalIgnoreCase);
			switch (key)
			{
				case "endmarker": tag.Endmarker = value; break;
				case "name": tag.Name = value; break;
				case "description": tag.Description = value; break;
				case "styletype": tag.StyleType = ParseEnum(value, ScrStyleType.Unknown); break;
				case "texttype": tag.TextType = ParseEnum(value, ScrTextType.Unspecified); break;
				case "textproperties":
					// "publishable vernacular" gives scrPublishable | scrVernacular; underscores
					// are dropped, and an unknown word adds nothing.
					tag.TextProperties = words.Aggregate(TextProperties.scrNone,
						(all, word) => all | ParseEnum("scr" + word.Replace("_", ""), TextProperties.scrNone));
					break;
				case "occursunder":
					// Cleared first, as the attributes are, so a repeated key replaces its list
					// rather than adding to it.
					tag.OccursUnderList.Clear();
					tag.OccursUnderList.AddRange(words);
					break;
				case "attributes":
					tag.Attributes.Clear();
					// "lemma ?strong" gives default "lemma", "lemma strong" gives none, and
					// "?lemma ?strong" gives "lemma".
					tag.Attributes.AddRange(words);
					// The first attribute is the default one, unless more than one is required.
					tag.DefaultAttribute = words.Length > 0 && words.Count(w => !w.StartsWith("?")) <= 1 ? words[0].TrimStart('?') : "";
					break;
				case "xmltag": tag.XMLTag = value; break;
				case "fontname": tag.Fontname = value; break;
				// A fraction is cut off: "10.5" gives 10. A value that isn't a number gives 0.
				case "fontsize": tag.FontSize = (int)ParseNumber(value); break;
				case "bold": tag.Bold = flag; break;
				case "italic": tag.Italic = flag; break;
				case "underline": tag.Underline = flag; break;
				case "smallcaps": tag.SmallCaps = flag; break;
				case "superscript": tag.Superscript = flag; break;
				case "subscript": tag.Subscript = flag; break;
				case "color":
					// A Windows colour number: 0x00BBGGRR.
					int bgr = (int)ParseNumber(value);
					// 255 gives (255, 0, 0), red; 16711680 (0xFF0000) gives (0, 0, 255), blue.
					tag.Color = new RgbColor(bgr & 0xFF, (bgr >> 8) & 0xFF, (bgr >> 16) & 0xFF, 255);
					break;
				case "justification":
					// Matched without case; "left" and anything unrecognised give JUSTIFY_LEFT.
					tag.JustificationType = value.ToLowerInvariant() switch
					{
						"center" => ScrJustificationType.JUSTIFY_CENTER,
						"right" => ScrJustificationType.JUSTIFY_RIGHT,
						"both" or "justified" => ScrJustificationType.JUSTIFY_BLOCK,
						_ => ScrJustificationType.JUSTIFY_LEFT
					};
					break;
				case "spacebefore": tag.SpaceBefore = (int)ParseNumber(value); break;
				case "spaceafter": tag.SpaceAfter = (int)ParseNumber(value); break;
				// Inches to thousandths: "0.125" gives 125.
				case "leftmargin": tag.LeftMargin = (int)Math.Round(ParseNumber(value) * 1000); break;
				case "rightmargin": tag.RightMargin = (int)Math.Round(ParseNumber(value) * 1000); break;
				case "firstlineindent": tag.FirstLineIndent = (int)Math.Round(ParseNumber(value) * 1000); break;
				case "linespacing": tag.LineSpacing = (int)ParseNumber(value); break;
			}
		}

		private static T ParseEnum<T>(string value, T otherwise) where T : struct
		{
			// Names are matched without case; a value that doesn't parse gives otherwise.
			return System.Enum.TryParse(value, true, out T result) ? result : otherwise;
		}

		private static double ParseNumber(string value)
		{
			// Read in the invariant culture, so "1.5" is one and a half on any device; anything
			// unparsable is 0.
			return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : 0;
		}
	}

	/// <summary>Checks the stylesheet's occurs-under rules as paragraph-level markers come one after another.</summary>
	public static class TagValidator
	{
		/// <summary>
		/// Whether <paramref name="tag"/> may come here: a tag with occurs-under markers must find one of them among
		/// the paragraph-level markers in <paramref name="stack"/> (the markers it is under, outermost first); a tag
		/// without them, or an unknown one, may come anywhere. When <paramref name="updateStack"/>, a valid tag with
		/// occurs-under markers then ends the stack, above the marker it was found under, and \id starts it anew. A text that starts
		/// at a \c (a chapter's, without \id) is that part of its book: the book's \id starts its stack.
		/// </summary>
		public static bool IsParagraphTagValid(List<ScrTag> stack, ScrTag tag, bool updateStack)
		{
			// && binds tighter than ||. An Unknown tag, or any tag other than \id without
			// occurs-under markers, is valid and leaves the stack alone. \id goes on, so that it
			// can reset the stack.
			if (tag.StyleType == ScrStyleType.Unknown || tag.OccursUnderList.Count == 0 && tag.Marker != "id")
				return true;
			// Added even when updateStack is false, so the caller's stack changes; a \c whose
			// occurs-under names id then finds it.
			if (stack.Count == 0 && tag.Marker == "c")
				stack.Add(new ScrTag("id"));
			// The innermost match counts. For an \id with no occurs-under markers, under is -1, so
			// the whole stack is cleared below.
			int under = stack.FindLastIndex(t => tag.OccursUnderList.Contains(t.Marker));
			if (tag.OccursUnderList.Count > 0 && under < 0)
				return false;
			if (updateStack)
			{
				// With stack [id, c, p] and a \q found under c, p goes and the stack becomes [id,
				// c, q].
				stack.RemoveRange(under + 1, stack.Count - under - 1);
				stack.Add(tag);
			}
			return true;
		}
	}
}
