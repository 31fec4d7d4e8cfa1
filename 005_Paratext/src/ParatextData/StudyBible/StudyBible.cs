using System;
using System.Collections.Generic;

namespace Paratext.Data.StudyBible
{
	/// <summary>One study Bible addition: something attached to a place in a book's text.</summary>
	[Serializable]
	public class UsfmModify
	{
		public UsfmModify(UsfmAttachment attachment)
		{
			Attachment = attachment;
		}

		public UsfmAttachment Attachment { get; }
	}

	/// <summary>Where an addition is attached.</summary>
	[Serializable]
	public class UsfmAttachment
	{
		public UsfmAttachment(int bookNum)
		{
			BookNum = bookNum;
		}

		public int BookNum { get; }

		/// <summary>The number of the book.</summary>
		public int GetBookId() => BookNum;
	}

	/// <summary>
	/// The additions of a study Bible additions project. PTLite neither makes nor edits study Bibles: no job keeps
	/// additions, so asking for them fails.
	/// </summary>
	public class StudyBibleOperations
	{
		public IEnumerable<UsfmModify> AllAdditions => throw new NotSupportedException("PTLite keeps no study Bible additions");

		public void SyncCachedGlobalDisconnects(List<UsfmModify> additions) =>
			throw new NotSupportedException("PTLite keeps no study Bible additions");
	}
}
