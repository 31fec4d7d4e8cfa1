using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.XPath;

namespace Paratext.Data.ScriptureTextTreatment
{
	/// <summary>The characters from Start up to End of a USFM string.</summary>
	public readonly struct TextRange
	{
		/// <summary>
		/// Start is not checked against End.
		/// </summary>
		public TextRange(int start, int end)
		{
			Start = start;
			End = end;
		}

		public int Start { get; }
		public int End { get; }
	}

	/// <summary>A piece of USX text and where its text lies in the USFM of its verse.</summary>
	public interface IFragment
	{
		/// <summary>Where <see cref="Text"/> starts in the verse's USFM.</summary>
		int Offset { get; }
		string Text { get; }
		TextRange TextRange { get; }
		/// <summary>The USX node the text comes from.</summary>
		XPathNavigator Nav { get; }
		/// <summary>Whether <see cref="Nav"/> is the text node itself (rather than an element).</summary>
		bool FragmentInTextNode { get; }
	}

	/// <summary>
	/// Turns the USX of one verse (from a verse, chapter or book element up to the next stopping element) back
	/// into USFM, and finds the text nodes in it, so that positions in the verse's USFM can be found in the USX.
	/// &lt;annot&gt; elements that annotations put in the USX are transparent.
	/// </summary>
	public static class UsxFragmenter
	{
		public static List<IFragment> FindFragments(ScrStylesheet stylesheet, XPathNavigator node, XPathExpression stop, out string usfm)
		{
			return FindFragments(stylesheet, node, nav => nav.Matches(stop), out usfm);
		}

		/// <summary>
		/// Walks the nodes in document order from node, climbing past node's own siblings and
		/// parents. It ends at the first later element that stop matches, or at the end of the
		/// document. Each fragment's Offset indexes into usfm.
		/// </summary>
		public static List<IFragment> FindFragments(ScrStylesheet stylesheet, XPathNavigator node, Func<XPathNavigator, bool> stop, out string usfm)
		{
			var sb = new StringBuilder();
			var fragments = new List<IFragment>();
			// The walk runs on a clone, so the caller's navigator stays where it was.
			XPathNavigator nav = node.Clone();
			// node's own start is always written: stop is only tested on the elements after it.
			AppendStart(sb, nav);
			// True while nav is an element whose start has been written and whose children have
			// not yet been visited.
			bool entered = true;
			while (true)
			{
				if (!entered || nav.NodeType != XPathNodeType.Element || !nav.MoveToFirstChild())
				{
					// An entered element with no children ends right away.
					if (entered && nav.NodeType == XPathNodeType.Element)
						AppendEnd(stylesheet, sb, nav);
					bool ended = false;
					while (!nav.MoveToNext())
					{
						// Each parent climbed to is closed. Reaching the root, or having no
						// parent, ends the walk.
						if (!nav.MoveToParent() || nav.NodeType == XPathNodeType.Root)
						{
							ended = true;
							break;
						}
						AppendEnd(stylesheet, sb, nav);
					}
					if (ended)
						break;
				}
				entered = false;
				if (nav.NodeType == XPathNodeType.Element)
				{
					// A stop element writes nothing, and elements still open at that point get no
					// end marker.
					if (stop(nav))
						break;
					AppendStart(sb, nav);
					entered = true;
				}
				else if (nav.NodeType == XPathNodeType.Text || nav.NodeType == XPathNodeType.Whitespace ||
					nav.NodeType == XPathNodeType.SignificantWhitespace)
				{
					// The offset is taken before the text is appended, so it is where the text
					// starts in usfm. Whitespace nodes are included so later offsets stay in step.
					// Other node types write nothing.
					fragments.Add(new Fragment(sb.Length, nav.Value, nav.Clone()));
					sb.Append(nav.Value);
				}
			}
			usfm = sb.ToString();
			return fragments;
		}

		private static void AppendStart(StringBuilder sb, XPathNavigator element)
		{
			// GetAttribute gives "" for an attribute that is absent, which is what the empty
			// checks below rely on.
			string style = element.GetAttribute("style", "");
			string Attribute(string name) => element.GetAttribute(name, "");
			switch (element.Name)
			{
				case "book":
					sb.Append("\\id ").Append(Attribute("code")).Append(' ');
					break;
				case "chapter":
					// A chapter element without a number writes nothing.
					if (Attribute("number") == "")
						break;
					sb.Append("\\c ").Append(Attribute("number"));
					if (Attribute("altnumber") != "")
						sb.Append(" \\ca ").Append(Attribute("altnumber")).Append("\\ca*");
					if (Attribute("pubnumber") != "")
						sb.Append("\n\\cp ").Append(Attribute("pubnumber"));
					break;
				case "verse":
					if (Attribute("number") == "")
						break;
					// For number 2 and altnumber 3 this writes "\v 2 \va 3\va* ".
					sb.Append("\\v ").Append(Attribute("number")).Append(' ');
					if (Attribute("altnumber") != "")
						sb.Append("\\va ").Append(Attribute("altnumber")).Append("\\va* ");
					if (Attribute("pubnumber") != "")
						sb.Append("\\vp ").Append(Attribute("pubnumber")).Append("\\vp* ");
					break;
				case "para":
					// A newline goes before every paragraph except at the very start, so usfm
					// never begins with one.
					if (sb.Length > 0)
						sb.Append('\n');
					sb.Append('\\').Append(style).Append(' ');
					break;
				case "char":
					// A char inside another char (annot elements aside) is written with "+", for
					// example "\+w ".
					sb.Append('\\').Append(IsNested(element) ? "+" : "").Append(style).Append(' ');
					break;
				case "note":
					// For style f and caller + this writes "\f + ".
					sb.Append('\\').Append(style).Append(' ').Append(Attribute("caller")).Append(' ');
					break;
				case "figure":
					sb.Append("\\fig ");
					break;
				case "ms":
					string attributes = AttributesUsfm(element);
					// For style qt-s with who="A" this writes "\qt-s |who="A"\*".
					sb.Append('\\').Append(style).Append(attributes != "" ? " |" + attributes : "").Append("\\*");
					break;
				case "unmatched":
					sb.Append('\\').Append(Attribute("marker"));
					break;
			}
		}

		private static void AppendEnd(ScrStylesheet stylesheet, StringBuilder sb, XPathNavigator element)
		{
			string style = element.GetAttribute("style", "");
			// An element without a closed attribute counts as closed; only "false" leaves it open.
			bool closed = element.GetAttribute("closed", "") != "false";
			string attributes = AttributesUsfm(element);
			switch (element.Name)
			{
				case "char":
					ScrTag tag = stylesheet.GetTag(style);
					// A char gets an end marker only when it is closed and its style either has an
					// end marker or is unknown to the stylesheet. Its attributes go in front, as
					// in |lemma="x"\w*.
					if (closed && (tag.Endmarker != "" || tag.StyleType == ScrStyleType.Unknown))
						sb.Append(attributes != "" ? "|" + attributes : "").Append('\\').Append(IsNested(element) ? "+" : "").Append(style).Append('*');
					break;
				case "note":
					if (closed)
						sb.Append('\\').Append(style).Append('*');
					break;
				case "figure":
					// file is written as src, so file="a.jpg" becomes |src="a.jpg"\fig*.
					sb.Append(attributes != "" ? "|" + attributes.Replace("file=", "src=") : "").Append("\\fig*");
					break;
			}
		}

		private static bool IsNested(XPathNavigator element)
		{
			XPathNavigator parent = element.Clone();
			// Annotations between a character and its parent don't count.
			while (parent.MoveToParent() && parent.Name == "annot")
			{
			}
			return parent.Name == "char";
		}

		/// <summary>The element's attributes as USFM attributes (style and the converter's own left out).</summary>
		private static string AttributesUsfm(XPathNavigator element)
		{
			var attributes = new List<string>();
			XPathNavigator nav = element.Clone();
			if (nav.MoveToFirstAttribute())
			{
				do
				{
					// style, closed and status are kept out of the USFM. Every other attribute is
					// written in document order.
					if (!new[] { "style", "closed", "status" }.Contains(nav.Name))
						attributes.Add(nav.Name + "=\"" + nav.Value + "\"");
				} while (nav.MoveToNextAttribute());
			}
			return string.Join(" ", attributes);
		}

		private class Fragment : IFragment
		{
			public Fragment(int offset, string text, XPathNavigator nav)
			{
				Offset = offset;
				Text = text;
				Nav = nav;
			}

			public int Offset { get; }
			public string Text { get; }
			/// <summary>
			/// End is one past the text's last character.
			/// </summary>
			public TextRange TextRange => new TextRange(Offset, Offset + Text.Length);
			public XPathNavigator Nav { get; }
			public bool FragmentInTextNode => true;
		}
	}
}
