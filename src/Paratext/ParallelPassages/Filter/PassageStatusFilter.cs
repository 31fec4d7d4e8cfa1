/*
 * Filter that keeps a passage when its stored status for a project matches a chosen set of states.
 * The constructor fixes the wanted state and the missing-text option, Initialize loads the
 * project's status store, and Accept looks each passage's state up in it. Initialize must run
 * before Accept because statuses is only assigned there.
 */
using Paratext.Data;
using Paratext.Data.Filters;
using Paratext.Data.ParallelPassages;
using SIL.Scripture;

namespace Paratext.ParallelPassages.Filter
{
	public class PassageStatusFilter : PassageFilter
	{
		private readonly PassageStates state;
		private readonly bool matchMissingText;
		/// <summary>
		/// Null until Initialize runs; it is not copied by Clone.
		/// </summary>
		private ParallelPassageStatuses statuses;

		public PassageStatusFilter(PassageStates state, bool matchMissingText)
		{
			this.state = state;
			this.matchMissingText = matchMissingText;
		}

		public override void Initialize(ScrText scrText)
		{
			statuses = ParallelPassageStatuses.Get(scrText);
		}

		public override FilterComponent<SLTParallelPassage> Clone()
		{
			// The clone carries only the constructor settings, so it needs its own Initialize call
			// before use.
			return new PassageStatusFilter(state, matchMissingText);
		}

		public override int Priority => 1;

		public override bool Accept(SLTParallelPassage item)
		{
			var itemState = statuses.GetPassageState(item.FullHeadReference, item.Verses);
			// state is tested as a bit mask, so a filter built with several flags accepts an item
			// matching any one of them; a MissingText item also passes when matchMissingText is
			// set.
			return (itemState & state) != 0 || (itemState == PassageStates.MissingText && matchMissingText);
		}

		public override string Description => "";

        protected override bool Equals(FilterComponent<SLTParallelPassage> other)
		{
			// Two status filters are equal when both settings match; the loaded statuses are not
			// compared.
			return other is PassageStatusFilter && ((PassageStatusFilter)other).state == state &&
				((PassageStatusFilter)other).matchMissingText == matchMissingText;
		}
	}
}
