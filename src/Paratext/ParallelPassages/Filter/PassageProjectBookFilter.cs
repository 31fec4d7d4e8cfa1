/*
 * Filter that keeps a parallel passage only when enough of its verses fall in books the project
 * contains. Initialize captures the project's set of present books, Clone copies that set, and
 * Accept counts the passage's verses against it.
 */
using System.Linq;
using Paratext.Data;
using Paratext.Data.Filters;
using SIL.Scripture;

namespace Paratext.ParallelPassages.Filter
{
	public sealed class PassageProjectBookFilter : PassageFilter
	{
		/// <summary>
		/// Starts empty, so before Initialize every passage is rejected because no verse counts as
		/// present.
		/// </summary>
		BookSet projectBooks = BookSet.Empty;

		public override void Initialize(ScrText scrText)
		{
            projectBooks = scrText.BooksPresentSet;
        }

        public override FilterComponent<SLTParallelPassage> Clone()
		{
			return new PassageProjectBookFilter { projectBooks = new BookSet(projectBooks) };
		}

		protected override bool Equals(FilterComponent<SLTParallelPassage> other)
		{
			// Equality ignores projectBooks, so any two instances of this filter compare equal
			// whatever project they were initialized with.
			return other is PassageProjectBookFilter;
		}

		// Returns true if there are at least two references in the passage located in the
		// project.
		public override bool Accept(SLTParallelPassage passage)
		{
			// Example: a passage with verses in two books where the project holds only one of them
			// counts 1 and is rejected.
			return passage.Verses.Count(r => projectBooks.IsSelected(r.BookNum)) > 1;
		}

		public override int Priority => 0;

		public override string Description => "";
	}
}
