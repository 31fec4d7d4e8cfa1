using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using Paratext.Data;
using Paratext.Data.ProjectComments;
using Paratext.Data.ScriptureTextTreatment;
using Paratext.InternalShared.ProjectComments;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.InternalShared.ScriptureEditor
{
	/// <summary>
	/// This class adds annotations (milestoned XML tags) to Scripture. Currently this is
	/// only used to display comments, but if performance is OK this can be used for other
	/// annotations like Macros, backtranslation, key terms, etc.
	/// </summary>
	public class Annotator
	{
		/// <summary>Xpath expression determined stopping points for fragments</summary>
		private static readonly XPathExpression annotateVerseStop = XPathExpression.Compile("verse | chapter[@number!='1'] | book");
		readonly List<AnnotationSource> annotationSources;
		readonly ScrText scrText;
		readonly int bookNum;
		readonly ScrVers versification;

		/// <summary>
		/// Predicate form of annotateVerseStop, used when not running on .NET. Both must match the
		/// same nodes: verse, book, and chapter other than chapter 1.
		/// </summary>
		private static bool AnnotateVerseStop(XPathNavigator nav)
		{
			string name = nav.Name;
			return name == "verse" || name == "book"
				|| name == "chapter" && nav.GetAttribute("number", "") != "1";
		}

		/// <summary>
		/// Assign annotations only for comments whose start selection is entirely contained in the verse.
		/// Note: this is not used for paratext data based annotations.
		/// </summary>
		public bool SameVerseOnly { get; set; }

		/// <summary>
		/// Assign annotations only if they directly match a fragment's start and end positions
		/// </summary>
		public bool FragementMatchOnly { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Annotator"/> class.
		/// </summary>
		/// <param name="annotationSources">The annotation sources.</param>
		/// <param name="scrText">The scr text.</param>
		/// <param name="bookNum">The book num.</param>
		/// <param name="versification"></param>
		public Annotator(List<AnnotationSource> annotationSources, ScrText scrText,
			int bookNum, ScrVers versification)
		{
			this.annotationSources = annotationSources;
			this.scrText = scrText;
			this.bookNum = bookNum;
			this.versification = versification;
		}

		/// <summary>
		/// Find all the Fragments in the provided XML USX. Updates the out USFM buffer.
		/// </summary>
		internal static List<IFragment> FindFragments(ScrStylesheet stylesheet, XPathNavigator node, ref string verseUsfm)
		{
            if (!Platform.IsDotNet)
				return UsxFragmenter.FindFragments(stylesheet, node, AnnotateVerseStop, out verseUsfm);
            return UsxFragmenter.FindFragments(stylesheet, node, annotateVerseStop, out verseUsfm);
		}

		private void AnnotateVerseNode(XPathNavigator node, VerseRef verseRef, Dictionary<string, Annotation> annots)
		{
			// Find the fragments.
			string verseUsfm = string.Empty;
			List<IFragment> fragments = null;
			var stylesheet = scrText.ScrStylesheet(verseRef.BookNum);
            foreach (AnnotationSource source in annotationSources)
			{
				var annotations = (IEnumerable<Annotation>)null;
				// Sources are first asked without verse USFM. If that returns null, or if an
				// earlier source already built fragments, the fragments and verseUsfm are rebuilt
				// and the USFM overload is used.
				if (fragments == null) // if found, don't need to look it up again
					annotations = source.GetAnnotations(scrText, verseRef);
				if (annotations == null)
				{
					fragments = FindFragments(stylesheet, node, ref verseUsfm);
					annotations = source.GetAnnotations(scrText, verseRef, verseUsfm);
				}

				// Start of the last successful splice in this node. int.MaxValue means none yet,
				// so SpliceAnnotation reuses the fragments it is given.
				int previousStart = int.MaxValue;
				var annotationList = annotations.ToArray();
				if (annotationList.Any())
				{
					// Sort annotations by the largest offset to the smallest offset to maintain the correct order in case there
					// are annotations at the same offset.
					IOrderedEnumerable<Annotation> reverseOrderedComments = annotationList.OrderByDescending(ann => ann.ScriptureSelection.StartPosition);
					foreach (Annotation annotation in reverseOrderedComments)
					{
						string id = null;

						// if SameVerseOnly is true filter out comments not in the current verse
						if (!SameVerseOnly || verseRef.InRange(annotation.ScriptureSelection.VerseRef, annotation.ScriptureSelection.EndVerseRef, true))
						{
							// A start position of 0 gives nothing to splice at, so the annotation
							// is hosted on an empty annot element instead.
							bool createEmptyAnnotation = annotation.ScriptureSelection.StartPosition == 0;
							if (!createEmptyAnnotation)
							{
								if (fragments == null)
									fragments = FindFragments(stylesheet, node, ref verseUsfm);
								id = SpliceAnnotation(scrText.ScrStylesheet(verseRef.BookNum), annotation, previousStart, node, ref fragments, ref verseUsfm, source.MaintainSelectionsOnWordBoundaries());
								// Null means the selection could not be placed: there were no
								// fragments, the quote was not found, or the node text changed.
								if (id == null)
									createEmptyAnnotation = true;
								else
									previousStart = annotation.ScriptureSelection.StartPosition;
							}

							// If splicing fails or is not attempted, we need to create an empty annotation at the Start of the verse.
							if (createEmptyAnnotation)
							{
								// Create a empty marker at the Start to host the annotation.
								if (FragementMatchOnly)
									continue;
                                // Reached only when FragementMatchOnly is false. With it set,
                                // unplaced annotations are skipped and never added to annots.
                                id = annotation.Id ?? Guid.NewGuid().ToString();
                                XPathNavigator navigator = node.CreateNavigator();
								navigator.AppendChildElement("", "annot", "", null);
								// AppendChildElement leaves the navigator where it was, so the new
								// element is reached as the last annot child.
								navigator = navigator.SelectSingleNode("annot[last()]");
                                navigator.CreateAttribute("", "id", "", id);
								navigator.CreateAttribute("", "style", "", annotation.Style);
								if (annotation.Icon != null)
									navigator.CreateAttribute("", "icon", "", annotation.Icon);
								// Appending changed the node's children, so the fragment offsets
								// no longer hold.
								fragments = null; // invalidate the spliced nodes so that new ones are recalculated
								previousStart = int.MaxValue;
							}

							// Keyed by id, so a later annotation with the same id replaces the
							// earlier entry.
							annots[id] = annotation;
						}
					}

					// Splices from this source changed the tree, so the next source must fragment
					// it again.
					fragments = null; // invalidate the spliced nodes so that new ones are recalculated
				}
			}
		}

		/// <summary>
		/// Breaks the given input (also requiring a bookNum and versification)
		/// into an XPathNavigator and VerseRef lists.
		/// </summary>
		/// <param name="nav">The nav.</param>
		/// <param name="nodes">The nodes.</param>
		/// <param name="verses">The verses.</param>
		internal void BreakUsxIntoVerses(XPathNavigator nav, out List<XPathNavigator> nodes, out List<VerseRef> verses)
		{
			BreakUsxIntoVerses(nav, out nodes, out verses, bookNum, versification);
		}

		/// <summary>
		/// Breaks the given input (also requiring a bookNum and versification)
		/// into an XPathNavigator and VerseRef lists.
		/// </summary>
		/// <param name="nav">The nav.</param>
		/// <param name="nodes">The nodes.</param>
		/// <param name="verses">The verses.</param>
		/// <param name="bookNum">The book num.</param>
		/// <param name="versification">The versification.</param>
		public static void BreakUsxIntoVerses(XPathNavigator nav, out List<XPathNavigator> nodes, out List<VerseRef> verses, int bookNum, ScrVers versification)
		{
			// Starts at 1:0, so the book node and everything before the first verse of chapter 1
			// share one verse-0 entry.
			VerseRef verseRef = new VerseRef(bookNum, 1, 0, versification);
			nodes = new List<XPathNavigator>();
			verses = new List<VerseRef>();
            // Chapter 1 is excluded, as in annotateVerseStop, so it does not open a second 1:0
            // segment after the book node.
            IEnumerable<XPathNavigator> matches = nav.Select("//book | //chapter[@number!='1'] | //verse").Cast<XPathNavigator>();
            if (Platform.IsMono)
                matches = matches.Select(item => item.Clone());
			// We have to clone because the underlying iterator gets changed on each nav.MoveNext().
            foreach (var node in matches.Select(item => item.Clone()))
			{
				if (node.Matches("book"))
				{
					verseRef.ChapterNum = 1;
					verseRef.VerseNum = 0;
				}

				if (node.Matches("chapter"))
				{
					verseRef.Chapter = node.GetAttribute("number", "");
					verseRef.VerseNum = 0;
				}
				else if (node.Matches("verse"))
				{
					verseRef.Verse = node.GetAttribute("number", "");
				}

				// Nodes and verses are parallel lists. Index i of one always belongs to index i of
				// the other.
				if (verseRef.ChapterNum >= 0 && verseRef.VerseNum >= 0)
				{
					nodes.Add(node);
					// Each entry gets its own copy, since later nodes keep changing verseRef.
					verses.Add(verseRef.Clone());
				}
			}
		}

		/// <summary>Annotates USX data.</summary>
		/// <param name="nav">The nav.</param>
		/// <returns>Dictionary of IDs to the annoation.</returns>
		public Dictionary<string, Annotation> AnnotateUsx(XPathNavigator nav)
		{
			Dictionary<string, Annotation> result = new Dictionary<string, Annotation>();
			// With no sources the tree is left untouched.
			if (annotationSources.Count == 0)
				return result;

			List<XPathNavigator> nodes;
			List<VerseRef> verses;
			BreakUsxIntoVerses(nav, out nodes, out verses);

			ParatextCommentManager.Get(scrText);
			// Every source receives the full verse list before any node is annotated.
			foreach (AnnotationSource source in annotationSources)
				source.AssignVerses(scrText, verses);

			for (int i = 0; i < nodes.Count; ++i)
				AnnotateVerseNode(nodes[i], verses[i], result);

			return result;
		}

		private static void AddStandardAttributes(Annotation annot, XPathNavigator node, string id)
		{
			node.CreateAttribute("", "id", "", id);
			node.CreateAttribute("", "style", "", annot.Style);
			if (annot.Icon != null)
				node.CreateAttribute("", "icon", "", annot.Icon);
		}
		/// <summary>Inserts a comment marker.
		/// Update text.
		/// Update ranges.</summary>
		internal static string SpliceAnnotation(ScrStylesheet stylesheet, Annotation annot, int previousStart, XPathNavigator topNode, ref List<IFragment> fragments, ref string usfm, bool maintainWordBoundaries)
		{
			if (fragments.Count == 0)
				return null; // Can't splice into a zero length text node.

			// Build an array of selectable characters.
			bool[] selectableText = new bool[usfm.Length + 1];
			foreach(var fragment in fragments)
			{
				for (int i = fragment.Offset; i <= fragment.Offset + fragment.Text.Length; ++i)
					selectableText[i] = true;
			}

			// Always can select at the start.
			selectableText[0] = true;

			// Variables we are going to revise.
			var scriptureSelection = annot.RecalculatedScriptureSelection ?? annot.ScriptureSelection;
			string contextBefore = scriptureSelection.ContextBefore;
			string selectedText = scriptureSelection.SelectedText;
			string contextAfter = scriptureSelection.ContextAfter;
			int offset = scriptureSelection.StartPosition;

			// Revise the contexts.
			if (PtxUtils.StringUtils.MatchAndReviseContexts(usfm, annot.ScriptureSelection.ContextBefore,
				annot.ScriptureSelection.SelectedText, annot.ScriptureSelection.ContextAfter, annot.ScriptureSelection.StartPosition,
				selectableText, maintainWordBoundaries, ref contextBefore, ref selectedText, ref contextAfter, ref offset, out int length))
			{
				// Stored on the annotation so later calls start from the revised selection.
				annot.RecalculatedScriptureSelection = new ScriptureSelection(scriptureSelection.VerseRef, selectedText, offset,
					contextBefore, contextAfter);
			}

			// Offset 0 counts as not found; position 0 is kept for empty annotations.
			if (offset == 0)
				return null; // Quote no longer occurs anywhere within text.

			// Ensure we are working on the final annot selection
			int startPosition;
			int textLength;
			if (annot.RecalculatedScriptureSelection != null)
			{
				startPosition = annot.RecalculatedScriptureSelection.StartPosition;
				textLength = annot.RecalculatedScriptureSelection.SelectedText.Length;
			}
			else
			{
				startPosition = annot.ScriptureSelection.StartPosition;
				textLength = annot.ScriptureSelection.SelectedText.Length;
			}

			// Re-query the DOM for node segmentation if we have changed verses.
			// Only continue to make selections within the proper verse, and only if we can't reuse the previously splice node.
			if (previousStart <= startPosition + textLength)
				fragments = UsxFragmenter.FindFragments(stylesheet, topNode, annotateVerseStop, out usfm);

			// Find the relevant fragment.
			IFragment frag = FindOffsetInFragments(fragments, offset);

			// Create the actual annotation.
			int fragAt = Math.Max(0, offset - frag.Offset);
			// Capped at the rest of this fragment, so a selection spanning fragments is marked
			// only within the first one.
			int fragCount = Math.Min(length - offset, frag.Text.Length - fragAt);
			// fragAt and fragCount are passed by ref, and the code below uses them as this call
			// leaves them.
			string annotText = frag.Text.SubstringWithSurrogates(ref fragAt, ref fragCount);
			XPathNavigator navigator = frag.Nav.CreateNavigator();
			string id = annot.Id ?? Guid.NewGuid().ToString();
			// A fragment not in a text node gets an empty annot prepended as its first child,
			// marked type="attribute". No text is wrapped.
			if (!frag.FragmentInTextNode)
			{
				navigator.PrependChildElement("", "annot", "", "");
				navigator.MoveToChild(XPathNodeType.Element);
				AddStandardAttributes(annot, navigator, id);
				navigator.CreateAttribute("", "type", "", "attribute");
			}
			else
			{
				int annLen = annotText.Length;
				// Splice the text into the XML.
				string txtBuilder = navigator.Value;

				if (txtBuilder.Length < fragAt + annLen)
					return null; // Text of node changed since we loaded it to create the fragments.

				// The text node is split in three. For "hello world" with fragAt 6 and annLen 5,
				// the node keeps "hello ", annot holds "world", and "" follows.
				string preAnnotation = txtBuilder.Substring(0, fragAt);
				string postAnnotation = txtBuilder.Substring(fragAt + annLen);
				navigator.SetValue(preAnnotation);

				navigator.InsertElementAfter("", "annot", "", annotText);
				navigator.MoveToNext();
				AddStandardAttributes(annot, navigator, id);
				// CDATA keeps characters such as < and & in the remaining text from being read as
				// markup.
				navigator.InsertAfter("<![CDATA[" + postAnnotation + "]]>");
			}
			return id;
		}

		/// <summary>
		/// Finds the offset in fragments.
		/// </summary>
		/// <param name="fragments">The fragments.</param>
		/// <param name="offset">The offset.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentException">offset must be within the text range for the list of fragments</exception>
		static IFragment FindOffsetInFragments(List<IFragment> fragments, int offset)
		{
			// An offset equal to the last fragment's TextRange.End is accepted.
			if (fragments.Count == 0 || (offset < fragments[0].Offset) || offset > fragments[fragments.Count - 1].TextRange.End)
				throw new ArgumentException("offset must be within the text range for the list of fragments");

			int left = 0;
			int right = fragments.Count - 1;
			// Binary Search
			while (true)
			{
				int mid = (left + right) / 2;
				IFragment node = fragments[mid];
				if (node.Offset > offset && left < mid) // mid > left check since / rounds down and may return left
				{
					right = mid - 1;
				}
				else if (node.Offset + node.Text.Length <= offset && right > mid)
				{
					left = mid + 1;
				}
				else
				{
					// An offset falling between two fragments resolves to the preceding fragment.
					if (node.Offset <= offset || mid <= 0)
						return node;
					// We have potentially landed between two fragments. Use the one that preceeds if this is the case.
					return fragments[mid - 1];
				}
			}
		}
	}

	/// <summary>Event args for adding and removing comments.</summary>
	public class AnnotationsChangedEventArgs : EventArgs
	{
		/// <summary>Project</summary>
		public readonly ScrText ScrText;

		/// <summary>Initializes a new instance of the <see cref="T:AnnotationsChangedEventArgs"/> class.</summary>
		/// <param name="scrText">The scripture text associated with the event args.</param>
		public AnnotationsChangedEventArgs(ScrText scrText)
		{
			ScrText = scrText;
		}
	}
}
