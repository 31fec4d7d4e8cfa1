/*
 * Abstract base for passage filters: each concrete filter must be given a project through
 * Initialize before it accepts or rejects passages.
 */
using Paratext.Data;
using Paratext.Data.Filters;

namespace Paratext.ParallelPassages.Filter
{
	public abstract class PassageFilter : FilterComponent<SLTParallelPassage>
	{
		public abstract void Initialize(ScrText scrText);
	}
}
