/*
 * Declares enums for parallel-passage display settings.
 */
using System;

namespace Paratext.ParallelPassages
{
	/// <summary>
	/// Powers of two combine; RowView | ColumnView equals 3.
	/// </summary>
	[Flags]
	public enum ParallelPassageViewType { RowView = 1, ColumnView = 2, Dynamic = 4 };
	public enum DegreeOfParallelism { None, Some, Exact};
	public enum ParallelPassageFilter { All, NTtoNT, NTtoOT, OTtoOT, Gospels}
	public enum ParallelPassageScope { ByVerse, ByChapter, ByBook}

}
