using PtxUtils;
using Paratext.Data.Checking;
using SIL.Scripture;

namespace Paratext.Data.Find
{
	/// <summary>What an item of a verse list is: an error in a verse, an error inside a verse's references, or a line heading others.</summary>
	public enum VerseListItemType
	{
		Error,
		Intra,
		Heading
	}

	/// <summary>An item of a list of verses (the results of a check or a find): a selection in a verse and a message about it, or a message alone.</summary>
	public class VerseListItem
	{
		/// <summary>A message alone (a heading of the list).</summary>
		public VerseListItem(string message)
			: this(null, message, MessageId.None, VerseListItemType.Heading)
		{
		}

		/// <summary>
		/// Only the heading constructor leaves Selection null, so VerseReference is null just for
		/// headings built that way.
		/// </summary>
		public VerseListItem(ScriptureSelection selection, string message, Enum<MessageId> messageId, VerseListItemType type)
		{
			Selection = selection;
			Message = message;
			MessageID = messageId;
			Type = type;
		}

		public ScriptureSelection Selection { get; }

		public string Message { get; }

		public Enum<MessageId> MessageID { get; }

		public VerseListItemType Type { get; }

		/// <summary>The verse of the selection, or null for a message alone.</summary>
		public VerseRef? VerseReference => Selection?.VerseRef;

		/// <summary>
		/// A message alone gives 0, below the number of any verse with a book, so ordering by it
		/// puts such messages first.
		/// </summary>
		public int BBBCCCVVV() => Selection?.VerseRef.BBBCCCVVV ?? 0;
	}

	/// <summary>The kinds of verse-list windows of the desktop program.</summary>
	public enum VerseListType
	{
		CheckingDialog
	}

	/// <summary>The desktop program's handler of a verse-list window (its heading and kind); PTLite hands results to its page instead.</summary>
	public class DefaultVerseListHandler
	{
		/// <summary>
		/// Holds only the heading and kind.
		/// </summary>
		public DefaultVerseListHandler(string headerText, VerseListType type)
		{
			HeaderText = headerText;
			Type = type;
		}

		public string HeaderText { get; }

		public VerseListType Type { get; }
	}
}
