/*
 * JSON data shapes exchanged with the web view for single note comments, assignable users,
 * footnotes, HTML and browser text selections, and commit messages. Each is marked Preserve so the
 * linker keeps its fields.
 */
using Xamarin.Forms.Internals;

namespace PTLite.jsonInterops
{
	[Preserve(AllMembers = true)]
	public class AssignableUserJS
	{
		public string value;
		public string primaryText;
	}

	[Preserve(AllMembers = true)]
	public class CommentJS
	{
		public string user;
		/// <summary>
		/// A comment carries its time twice: as a display string and as a Unix time value in
		/// unixTime.
		/// </summary>
		public string date;
		public long unixTime;
		public string assignedUser;
		public string formattedHtml;
		public string acceptedXml;
		public string rejectedXml;
		public string mergedUsfm;
	}

	[Preserve(AllMembers = true)]
	public class FootnoteJS
	{
		public string project;
		public string footnoteId;
		public string usfm;
		public string usx;
		public bool editable;
		public string book;
		public string chapter;
		public string verse;
	}

	[Preserve(AllMembers = true)]
	public class HtmlSelection
	{
		public string htmlBefore;
		public string htmlSelection;
		public string htmlAfter;
		public string textBefore;
		public string textSelection;
		public string textAfter;

		public string project;
		public string book;
		public string chapter;
	}

	[Preserve(AllMembers = true)]
	public class BrowserTextSelection
	{
		/// <summary>
		/// Offsets arrive as strings, not numbers, and must be parsed by the receiver.
		/// </summary>
		public string start;
		public string length;
		public string beforeHtml;
		public string afterHtml;
	}

	[Preserve(AllMembers = true)]
	public class HtmlFootnote
	{
		public string html;
	}

	[Preserve(AllMembers = true)]
	public class CommitMessage
	{
		public string commitMessage;
	}
}
