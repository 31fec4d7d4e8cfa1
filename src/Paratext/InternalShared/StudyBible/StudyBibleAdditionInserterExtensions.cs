using System;
using System.Collections.Generic;
using System.Xml;
using Paratext.Data.StudyBible;

namespace Paratext.InternalShared.StudyBible
{
	/// <summary>
	/// Every call throws NotSupportedException, so callers must not offer study Bible additions
	/// here.
	/// </summary>
	public static class StudyBibleAdditionInserterExtensions
	{
		/// <summary>Puts study Bible additions into a book's USX. PTLite keeps no study Bible additions.</summary>
		public static void AddAttachmentsToUsx(this StudyBibleAdditionInserter inserter, XmlDocument usx, List<UsfmModify> additions, int bookNum) =>
			throw new NotSupportedException("PTLite keeps no study Bible additions");
	}
}
