using System;
using System.Collections.Generic;
using System.Linq;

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
	/// The additions of a study Bible additions project. PTLite neither makes nor edits study Bibles: it keeps no
	/// additions, so asking for them fails.
	/// </summary>
	public class StudyBibleOperations
	{
		/// <summary>
		/// Any read throws, so nothing in PTLite may ask for additions.
		/// </summary>
		public IEnumerable<UsfmModify> AllAdditions => throw new NotSupportedException("PTLite keeps no study Bible additions");

		public void SyncCachedGlobalDisconnects(List<UsfmModify> additions) =>
			throw new NotSupportedException("PTLite keeps no study Bible additions");

		public IEnumerable<UsfmModify> GetSelectedAdditions(Func<UsfmModify, bool> select) =>
			throw new NotSupportedException("PTLite keeps no study Bible additions");
	}

	/// <summary>A study Bible's additions merged into its base text; without additions (PTLite keeps none) it reads as the project.</summary>
	public class MergedStudyBible : ScrText
	{
		public MergedStudyBible(ScrText additions)
			: base(additions.Directory)
		{
		}
	}

	/// <summary>Applies study Bible additions to a book's USFM (what each flag lets it change); with no additions the USFM stays as it is.</summary>
	public class UsfmModifier
	{
		readonly List<UsfmModify> _additions;

		public UsfmModifier(ScrText scrText, IEnumerable<UsfmModify> additions)
		{
			// The additions are read once here. scrText is not kept.
			_additions = additions.ToList();
		}

		/// <summary>
		/// These flags are kept, but Apply reads none of them.
		/// </summary>
		public bool ApplyDisconnectedItems { get; set; }
		public bool AddUsfm { get; set; }
		public bool AddSidebar { get; set; }
		public bool AddParagraph { get; set; }
		public bool HideParagraph { get; set; }
		public bool ReplaceParagraph { get; set; }
		public bool ForFindReplace { get; set; }
		public bool ReplaceBaseText { get; set; }

		/// <summary>
		/// With no additions the USFM comes back unchanged, whatever throwOnError is. Any addition
		/// throws.
		/// </summary>
		public string Apply(string usfm, int bookNum, bool throwOnError) => _additions.Count == 0 ? usfm :
			throw new NotSupportedException("PTLite keeps no study Bible additions");
	}
}
