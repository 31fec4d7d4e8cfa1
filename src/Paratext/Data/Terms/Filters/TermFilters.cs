using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data.Filters;
using SIL.Scripture;

namespace Paratext.Data.Terms.Filters
{
	/// <summary>
	/// Lets an item through at a reference (Reference) that lies where one of the item's current references does: in all
	/// books, the same book, chapter or verse.
	/// </summary>
	public abstract class LocationFilter<T> : FilterComponent<T>
	{
		readonly Func<T, IEnumerable<VerseRef>> _currentRefs;

		/// <summary>
		/// currentRefs gives an item's references. With null, every item is accepted; with no
		/// references, an item is rejected.
		/// </summary>
		protected LocationFilter(Func<T, IEnumerable<VerseRef>> currentRefs)
		{
			_currentRefs = currentRefs;
		}

		/// <summary>The reference the item is tested at.</summary>
		public VerseRef Reference { get; set; }

		/// <summary>
		/// Any one of the item's references at the same place is enough.
		/// </summary>
		public override bool Accept(T item) => _currentRefs == null || _currentRefs(item).Any(current => SamePlace(current, Reference));

		protected abstract bool SamePlace(VerseRef current, VerseRef reference);
	}

	public class AllBooksFilter<T> : LocationFilter<T>
	{
		public AllBooksFilter()
			: base(null)
		{
		}

		/// <summary>
		/// Never called, since the base gets no currentRefs and accepts everything first.
		/// </summary>
		protected override bool SamePlace(VerseRef current, VerseRef reference) => true;
	}

	public class CurrentBookFilter<T> : LocationFilter<T>
	{
		public CurrentBookFilter(Func<T, IEnumerable<VerseRef>> currentRefs)
			: base(currentRefs)
		{
		}

		protected override bool SamePlace(VerseRef current, VerseRef reference) => current.BookNum == reference.BookNum;
	}

	public class CurrentChapterFilter<T> : LocationFilter<T>
	{
		public CurrentChapterFilter(Func<T, IEnumerable<VerseRef>> currentRefs)
			: base(currentRefs)
		{
		}

		/// <summary>
		/// BBBCCC is book and chapter, so GEN 1:3 (001001003) compares as 001001.
		/// </summary>
		protected override bool SamePlace(VerseRef current, VerseRef reference) => current.BBBCCC == reference.BBBCCC;
	}

	public class CurrentVerseFilter<T> : LocationFilter<T>
	{
		public CurrentVerseFilter(Func<T, IEnumerable<VerseRef>> currentRefs)
			: base(currentRefs)
		{
		}

		protected override bool SamePlace(VerseRef current, VerseRef reference) => current.BBBCCCVVV == reference.BBBCCCVVV;
	}

	/// <summary>
	/// Joins a project, a location filter of its terms and what the filtered occurrences are read with: the text provider
	/// (or a function that gives another text for an occurrence, null for the provider's) and the counts provider.
	/// </summary>
	public class TermFilterSelectionAdapter
	{
		readonly ScrText _scrText;
		readonly Func<ScrText, VerseRef, Term, string> _verseText;
		readonly LocationFilter<Term> _filter;
		RenderingCountsProvider _countsProvider;

		public TermFilterSelectionAdapter(ScrText scrText, Func<ScrText, VerseRef, Term, string> verseText, LocationFilter<Term> filter)
		{
			_scrText = scrText;
			_verseText = verseText;
			_filter = filter;
		}

		public IBiblicalTermsTextProvider TextProvider { get; private set; }

		/// <summary>
		/// biblicalTerms is not kept.
		/// </summary>
		public void InitializeFilters(IBiblicalTermsTextProvider textProvider, RenderingCountsProvider countsProvider, BiblicalTerms biblicalTerms)
		{
			TextProvider = textProvider;
			_countsProvider = countsProvider;
		}

		/// <summary>The current reference moved (the filters read it through their function): the counts are made anew unless kept.</summary>
		public void Update(VerseRef currentRef, bool keepCounts)
		{
			// currentRef is not stored; the filters read the current references through their own
			// function. With keepCounts, counts made at the earlier reference stay.
			if (!keepCounts)
				_countsProvider?.Clear();
		}

		/// <summary>True when the filter lets a term through at an occurrence (in any versification).</summary>
		public bool Accepts(Term term, VerseRef occurrence)
		{
			// Reference is set and then read, so the lock keeps two threads from testing against
			// each other's reference.
			lock (_filter)
			{
				// The occurrence is moved from its own versification to the project's before it is
				// tested.
				_filter.Reference = RenderingMatcher.InVersification(occurrence, _scrText.Settings.Versification);
				return _filter.Accept(term);
			}
		}

		/// <summary>The text of a verse of a project (a reference in its versification) in which the term is looked for.</summary>
		public string GetVerseText(ScrText scrText, Term term, VerseRef vref) => _verseText(scrText, vref, term) ?? TextProvider.GetVerseText(scrText, vref);
	}
}
