/*
 * Drives the Paratext.Data USFM classes directly, with no launcher session. The tests tokenize
 * USFM and write it back, convert it to USX 3.0, find the text nodes of one verse in USX, check
 * paragraph markers against what they may occur under, and read marker properties. Every test
 * shares one stylesheet, which is loaded once from usfm.sty in the test output's Assets folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Paratext.Data;
using Paratext.Data.ScriptureTextTreatment;
using Xunit;

namespace PTLite.Tests
{
	public class UsfmTests
	{
		private static readonly ScrStylesheet _stylesheet =
			new ScrStylesheet(Path.Combine(AppContext.BaseDirectory, "Assets", "paratext", "usfm.sty"));

		/// <summary>
		/// Tokenizes the USFM and writes USX into a string, without an XML declaration, so results
		/// can be compared as whole strings.
		/// </summary>
		private static string Usx(string usfm)
		{
			var sb = new StringBuilder();
			// The writer is disposed when the using statement ends, which flushes its output
			// before the builder is read.
			using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
				UsfmToUsx.ConvertToXmlWriter(_stylesheet, UsfmToken.Tokenize(_stylesheet, usfm, false), writer, false, null);
			return sb.ToString();
		}

		[Fact]
		public void Tokenize_SplitsMarkersWithTheirDataAndAttributes_AndToUsfmWritesThemBack()
		{
			// The sample holds a verse range, a character style, a footnote with a nested +w
			// carrying an attribute, and a milestone pair with an attribute.
			string usfm = "\\p\n\\v 1-2 The \\nd Lord\\nd* said\\f + \\fr 1.1: \\ft Or \\+w king|lemma=\"melek\"\\+w*\\f*\n" +
				"\\qt-s |who=\"Jesus\"\\*Come\\qt-e\\*";
			var tokens = UsfmToken.Tokenize(_stylesheet, usfm, false);

			// Each token is shown as its type, marker, text, end marker and data, with nulls
			// dropped. For example, "Note f f* +" carries the caller + as data, and "Verse v 1-2"
			// carries the range.
			Assert.Equal(new[] { "Paragraph p", "Verse v 1-2", "Text The ", "Character nd nd*", "Text Lord", "End nd*",
				"Text  said", "Note f f* +", "Character fr fr*", "Text 1.1: ", "Character ft ft*", "Text Or ",
				"Character +w +w*", "Text king", "End +w*", "End f*", "Text  ", "Milestone qt-s", "Text Come", "MilestoneEnd qt-e" },
				tokens.Select(t => string.Join(" ", new[] { t.Type.ToString(), t.Marker, t.Text, t.EndMarker, t.Data }.Where(s => s != null))));
			// Token 12 is the +w character token, whose attribute was read from |lemma="melek".
			Assert.Equal("lemma=melek", string.Join(",", tokens[12].Attributes.Select(a => a.Name + "=" + a.Value)));
			// Token 17 is the qt-s milestone.
			Assert.Equal("Jesus", tokens[17].Attributes.Single(a => a.Name.InternalValue == "who").Value);
			// Writing back gives the same USFM, except that the newline after \f* becomes a space.
			Assert.Equal(usfm.Replace("\\f*\n", "\\f* "), UsfmToken.ToUsfm(tokens));
		}

		[Fact]
		public void UsfmToUsx_WritesUsx3WithVerseEndsBeforeHeadingsAndOpenNoteCharsMarked()
		{
			string usx = Usx("\\id PSA Psalms\n\\c 1\n\\s1 The Two Ways\n\\q1\n\\v 1 Blessed is the one\n\\q2 who does not walk\n" +
				"\\v 2 but delights\\f + \\fr 1.2 \\ft Or \\fq law\\fq*.\\f*\n\\s1 Next\n\\p \\v 3 \\fig Tree|src=\"tree.jpg\" size=\"col\"\\fig*");

			// Each verse gets a closing verse eid at the end of its last paragraph, ahead of a
			// following heading, and the chapter eid comes last. The fr and ft chars have no end
			// markers, so they are written with closed="false". The fq char is closed and gets no
			// such attribute. The figure's attributes become XML attributes and its text becomes
			// the element's content.
			Assert.Equal("<usx version=\"3.0\"><book code=\"PSA\" style=\"id\">Psalms</book>" +
				"<chapter number=\"1\" style=\"c\" sid=\"PSA 1\" /><para style=\"s1\">The Two Ways</para>" +
				"<para style=\"q1\"><verse number=\"1\" style=\"v\" sid=\"PSA 1:1\" />Blessed is the one</para>" +
				"<para style=\"q2\">who does not walk <verse eid=\"PSA 1:1\" /><verse number=\"2\" style=\"v\" sid=\"PSA 1:2\" />but delights" +
				"<note caller=\"+\" style=\"f\"><char style=\"fr\" closed=\"false\">1.2 </char><char style=\"ft\" closed=\"false\">Or </char>" +
				"<char style=\"fq\">law</char>.</note><verse eid=\"PSA 1:2\" /></para><para style=\"s1\">Next</para>" +
				"<para style=\"p\"><verse number=\"3\" style=\"v\" sid=\"PSA 1:3\" /><figure style=\"fig\" file=\"tree.jpg\" size=\"col\">Tree</figure>" +
				"<verse eid=\"PSA 1:3\" /></para><chapter eid=\"PSA 1\" /></usx>", usx);
		}

		[Fact]
		public void UsxFragmenter_GivesBackAVersesUsfmWithItsTextNodesAtTheirOffsets()
		{
			var usx = new XmlDocument();
			usx.LoadXml(Usx("\\id MAT\n\\c 1\n\\p\n\\v 1 One\n\\v 2 The \\w Lord|lemma=\"kurios\"\\w* said\\f + \\fr 1.2 \\ft Or\\f*\n\\q1 go \\nd x \\+add y\\+add*\\nd*\n\\v 3 Three"));
			XPathNavigator verse2 = usx.CreateNavigator().SelectSingleNode("//verse[@number='2']");

			// The XPath lists the nodes that end a verse, so the fragments and USFM for verse 2
			// stop at the verse 3 marker.
			var fragments = UsxFragmenter.FindFragments(_stylesheet, verse2, XPathExpression.Compile("verse | chapter | book"), out string usfm);

			// The verse's USFM runs on through the q1 paragraph, because that paragraph comes
			// before verse 3.
			Assert.Equal("\\v 2 The \\w Lord|lemma=\"kurios\"\\w* said\\f + \\fr 1.2 \\ft Or\\f*\n\\q1 go \\nd x \\+add y\\+add*\\nd*", usfm.TrimEnd());
			// Each fragment's offset points at its own text inside the returned USFM.
			Assert.All(fragments, f => Assert.Equal(f.Text, usfm.Substring(f.Offset, f.Text.Length)));
			// Only text nodes become fragments, so markers and the lemma value are not included.
			Assert.Equal(new[] { "The ", "Lord", " said", "1.2 ", "Or", "go ", "x ", "y" }, fragments.Select(f => f.Text));
		}

		[Fact]
		public void TagValidator_ChecksParagraphsAgainstTheMarkersTheyOccurUnder()
		{
			// The stack holds the enclosing tags, and each call to IsParagraphTagValid updates it.
			var stack = new System.Collections.Generic.List<ScrTag>();
			bool Valid(string marker) => TagValidator.IsParagraphTagValid(stack, _stylesheet.GetTag(marker), true);

			// With nothing on the stack, p has nothing to occur under.
			Assert.False(Valid("p"));
			Assert.True(Valid("id") && Valid("ip"));
			// q1 is not valid under id alone, because it needs a chapter.
			Assert.False(Valid("q1"));
			Assert.True(Valid("c") && Valid("rem") && Valid("p") && Valid("s1") && Valid("q1"));
			// Under c the paragraphs replace one another, so only the last paragraph, q1, stays on
			// the stack.
			Assert.Equal(new[] { "id", "c", "q1" }, stack.Select(t => t.Marker));
		}

		[Fact]
		public void TagValidator_TakesAChaptersTextAsThatPartOfItsBook()
		{
			var stack = new System.Collections.Generic.List<ScrTag>();
			bool Valid(string marker) => TagValidator.IsParagraphTagValid(stack, _stylesheet.GetTag(marker), true);

			// A chapter on an empty stack is taken as part of a book, and a second chapter
			// replaces the first.
			Assert.True(Valid("c") && Valid("p") && Valid("c"));
			// The book's id is put on the stack under the chapter even though it was never given.
			Assert.Equal(new[] { "id", "c" }, stack.Select(t => t.Marker));
		}

		[Fact]
		public void Stylesheet_ReadsAMarkersPropertiesFromTheStyFile()
		{
			ScrTag tag = _stylesheet.GetTag("q2");

			Assert.Equal(ScrStyleType.Paragraph, tag.StyleType);
			Assert.Equal(ScrTextType.VerseText, tag.TextType);
			Assert.True((tag.TextProperties & TextProperties.scrPoetic) != 0);
			// The margins are compared with the numbers exactly as the sty file gives them.
			Assert.Equal(750, tag.LeftMargin);
			Assert.Equal(-250, tag.FirstLineIndent);
			Assert.Equal(new[] { "c" }, tag.OccursUnderList);
			// Masking with 0xFFFFFF drops the alpha byte, which leaves only the RGB part of the
			// colour.
			Assert.Equal(0xFF0000, _stylesheet.GetTag("wj").Color.ARGB & 0xFFFFFF);
			Assert.Equal("lemma", _stylesheet.GetTag("w").DefaultAttribute);
		}
	}
}
