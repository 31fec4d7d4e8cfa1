using System;
using PTLite.jsonInterops.biblicalTerms;
using SharedNonPortable;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region biblical terms
		/// <summary>The project's biblical terms adapter, its cache made; the adapter tells the page of the project's changes.</summary>
		BiblicalTermsAdapter TermsAdapter(string project)
		{
			// The cache is made on every call. Changes go to the page with their write scope.
			BiblicalTermsAdapter adapter = BiblicalTermsAdapter.Get(project, (name, writeScope) => _cSharpObject?.EmitProjectChanged(name, writeScope));
			adapter.InitializeBiblicalTermsCache();
			return adapter;
		}

		public virtual void InitializeBiblicalTermsCache(string project, Action<string, string> changeListener)
		{
			// Here the caller's listener is used, not the page's.
			BiblicalTermsAdapter.Get(project, changeListener).InitializeBiblicalTermsCache();
		}

		/// <summary>The terms of the current chapter (or verse, with the filter "currentVerse"), sorted and paged, as JSON.</summary>
		public virtual string GetBiblicalTerms(BiblicalTermsDataRequest dataRequest, string currentBook, string currentChapter, string currentVerse)
		{
			return TermsAdapter(dataRequest.scrTextName).GetBiblicalTerms(currentBook, currentChapter, currentVerse, dataRequest.page,
				dataRequest.pageSize, dataRequest.sorted, dataRequest.filter, dataRequest.transliterateTerm);
		}

		/// <summary>A term's occurrences that the request's filter lets through, with their status and text, as JSON; null for an unknown term.</summary>
		public virtual string GetBiblicalTermOccurrences(TermOccurrence dataRequest, string currentBook, string currentChapter, string currentVerse)
		{
			return TermsAdapter(dataRequest.scrTextName).GetBiblicalTermOccurrences(dataRequest, currentBook, currentChapter, currentVerse);
		}

		public virtual string GetBiblicalTermNotes(TermOccurrence dataRequest) => TermsAdapter(dataRequest.scrTextName).GetBiblicalTermNotes(dataRequest.termId);

		/// <summary>The description of the project's renderings of a term.</summary>
		public virtual string GetBiblicalTermDescription(TermOccurrence dataRequest) =>
			TermsAdapter(dataRequest.scrTextName).GetBiblicalTermDescription(dataRequest.termId);

		/// <summary>Saves a term's renderings and their description in the project.</summary>
		public virtual void UpdateBiblicalTerm(UpdateTerm updateTerm)
		{
			BiblicalTermsAdapter adapter = TermsAdapter(updateTerm.scrTextName);
			adapter.UpdateBiblicalTermRenderings(updateTerm.termId, updateTerm.renderings, updateTerm.description, updateTerm.guess);
			// The renderings are saved here. The occurrence update below makes no Save call.
			adapter.Save();
		}

		/// <summary>Denies an occurrence of a term (the project renders it otherwise), or takes the denial back.</summary>
		public virtual void UpdateBiblicalTermOccurrence(UpdateTermOccurrence updateTermOccurrence)
		{
			TermsAdapter(updateTermOccurrence.scrTextName).UpdateBiblicalTermOccurrence(updateTermOccurrence.termId, updateTermOccurrence.verseRef,
				updateTermOccurrence.deny);
		}
		#endregion
	}
}
