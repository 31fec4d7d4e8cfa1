/*
 * Counts are computed once per term id: the project's renderings are matched against the term's
 * verses that the selection adapter accepts, then reused until Clear. The dictionary is locked so
 * concurrent callers share one cache.
 */
using System.Collections.Generic;
using System.Linq;
using Paratext.Data.Linguistics;
using Paratext.Data.Terms.Filters;

namespace Paratext.Data.Terms
{
	/// <summary>The counts of a project's renderings of terms at the occurrences a term filter lets through, kept until cleared.</summary>
	public class RenderingCountsProvider
	{
		readonly ScrText _scrText;
		readonly ParatextLexicalAnalyser _analyser;
		readonly TermFilterSelectionAdapter _selectionAdapter;
		readonly Dictionary<string, RenderingCounts> _counts = new Dictionary<string, RenderingCounts>();

		public RenderingCountsProvider(ScrText scrText, ParatextLexicalAnalyser analyser, TermFilterSelectionAdapter selectionAdapter)
		{
			_scrText = scrText;
			_analyser = analyser;
			_selectionAdapter = selectionAdapter;
		}

		public RenderingCounts GetCountsFor(Term term)
		{
			lock (_counts)
			{
				// The key is only the term's id, so two Term objects with the same id share one
				// result.
				if (!_counts.TryGetValue(term.Id, out RenderingCounts counts))
				{
					// The filter and text provider are read only here, so later changes to them or
					// to the renderings show only after Clear.
					_counts[term.Id] = counts = TermRenderings.GetTermRenderings(_scrText).GetRendering(term.Id).GetMatcher().RecheckItem(_scrText, _analyser,
						term.VerseRefs().Where(v => _selectionAdapter.Accepts(term, v)), _selectionAdapter.TextProvider);
				}
				return counts;
			}
		}

		public void Clear()
		{
			lock (_counts)
				_counts.Clear();
		}
	}
}
