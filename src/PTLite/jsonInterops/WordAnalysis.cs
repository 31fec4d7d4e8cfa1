/*
 * JSON request shapes for word analyses and permission checks. Also defines a chain of location
 * types: ProjectBook is extended by ProjectBookChapter, which is extended in turn by
 * ProjectBookChapterVerse and ProjectBookChapterView.
 */
using System.Collections.Generic;
using PTLite.jsInterops;
using PTLite.jsonInterops.Interlinearizer;
using Xamarin.Forms.Internals;

namespace PTLite.jsonInterops
{
	// ReSharper disable once InconsistentNaming
	[Preserve(AllMembers = true)]
	public class WordAnalysis : ProjectAndWord
	{
		/// <summary>
		/// Here analysis is a single string, whereas WordWithAnalysisLexemes carries it as a
		/// sequence of Lexeme.
		/// </summary>
		public string analysis;
	}

	// ReSharper disable once InconsistentNaming
	[Preserve(AllMembers = true)]
	public class WordWithAnalysisLexemes : ProjectAndWord
	{
		public IEnumerable<Lexeme> analysis;
		public bool allowGuess;
	}

	[Preserve(AllMembers = true)]
	public class PermissionCheck
	{
		public string project;
		public string permissionType;
		public string book;
		public string chapter;
	}

	// ReSharper disable InconsistentNaming
	[Preserve(AllMembers = true)]
	public class ProjectBook
	{
		public string project;
		public string book;
	}

	[Preserve(AllMembers = true)]
	public class ProjectBookChapter : ProjectBook
	{
		/// <summary>
		/// Chapter and verse are strings at every level of this chain.
		/// </summary>
		public string chapter;
	}

	[Preserve(AllMembers = true)]
	public class ProjectBookChapterVerse : ProjectBookChapter
	{
		public string verse;
	}

	[Preserve(AllMembers = true)]
	public class ProjectValue
	{
		public string project;
		public string value;
	}

	[Preserve(AllMembers = true)]
	public class ProjectBookChapterView : ProjectBookChapter
	{
		public ProjectViewType view;
	}
	// ReSharper restore InconsistentNaming
}
