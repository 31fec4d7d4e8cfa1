using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Marble;
using PTLite.jsonInterops;
using SIL.Scripture;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region enhanced (Marble) resources
		/// <summary>
		/// Null both for an unknown project and for one that is not an enhanced resource.
		/// </summary>
		static MarbleScrText Marble(string project) => ScrTextCollection.Find(project) as MarbleScrText;

		/// <summary>The installed lexicons (SDBG, SDBH).</summary>
		static IEnumerable<MarbleScrText> Lexicons =>
			new[] { "SDBG", "SDBH" }.Select(MarbleDataAccess.Default.GetResearchProject).Where(lexicon => lexicon != null);

		public virtual IEnumerable<Project> GetEnhancedResourceProjects() => MarbleDataAccess.Default.EnhancedResources.Select(ProjectOf).ToList();

		public virtual bool IsEnhancedResource(string project) => Marble(project) != null;

		/// <summary>The tokens of a verse of an enhanced resource (of its chapter without a verse); null for a project that isn't one.</summary>
		public virtual IEnumerable<MarbleTokenJS> GetMarbleTokens(string project, string book, string chapter, string verse)
		{
			MarbleScrText marble = Marble(project);
			if (marble == null)
				return null;
			// Without a verse, verse "0" only makes the reference valid, and the whole chapter's
			// tokens are taken.
			var verseRef = new VerseRef(book, chapter, string.IsNullOrEmpty(verse) ? "0" : verse, marble.Settings.Versification);
			List<MarbleToken> tokens = string.IsNullOrEmpty(verse) ? marble.GetChapterTokens(verseRef)?.Tokens : marble.GetVerseTokens(verseRef);
			// Missing tokens give an empty list. Null is kept for a project that is not an
			// enhanced resource.
			return (tokens ?? new List<MarbleToken>()).Select(TokenJS).ToList();
		}

		static MarbleTokenJS TokenJS(MarbleToken token)
		{
			// A null token passes through as null, so FindMarbleToken gives null both for an
			// unlinked word and for a project that is not an enhanced resource.
			return token == null ? null : new MarbleTokenJS
			{
				type = token.Type.ToString(),
				value = token.Value,
				phraseText = token.PhraseText,
				sourceText = token.SourceText,
				partsOfSpeach = token.PartOfSpeech,
				targetLinks = token.TargetLinks,
				verseReference = token.VerseReference,
				strongNumber = token.StrongNumber,
			};
		}

		/// <summary>The entry of a lemma in the lexicons; null when they have none.</summary>
		public virtual MarbleLexicalEntryJS GetMarbleLexicalEntry(string dbkey)
		{
			// The first lexicon holding the key wins, with SDBG before SDBH. A null language keeps
			// the senses of every language.
			return EntryJS(Lexicons.Select(lexicon => lexicon.GetEntry(dbkey)).FirstOrDefault(entry => entry != null), null);
		}

		/// <summary>An entry for the page, with its senses in one language (all, without one).</summary>
		static MarbleLexicalEntryJS EntryJS(Lexicon_Entry entry, string languageCode)
		{
			return entry == null ? null : new MarbleLexicalEntryJS
			{
				id = entry.Id,
				lemma = entry.Lemma,
				alternativeLemma = entry.AlternateLemmas.ToArray(),
				baseForms = entry.BaseForms.Select(form => new MarbleLexiconBaseForm
				{
					id = form.Id,
					partsOfSpeech = form.PartsOfSpeech.ToArray(),
					lexMeanings = form.LEXMeanings.Select(meaning => new MarbleLexicalMeaning
					{
						id = meaning.Id,
						lexEntryCode = meaning.LEXEntryCode,
						lexDomains = meaning.LEXDomains.ToArray(),
						lexSubDomains = meaning.LEXSubDomains.ToArray(),
						lexSenses = meaning.LEXSenses.Where(sense => languageCode == null || sense.LanguageCode == languageCode)
							.Select(sense => new MarbleSense { languageCode = sense.LanguageCode, definitionShort = sense.DefinitionShort, glosses = sense.Glosses.ToArray() })
							.ToArray(),
					}).ToArray(),
				}).ToArray(),
			};
		}

		/// <summary>A source-language word of GNT or BHS by its 14-digit reference; null when there is none.</summary>
		public virtual MarbleSourceWord FindMarbleSourceWord(string verseRefString)
		{
			SourceWord word = MarbleScrText.FindSourceWord(verseRefString);
			return word == null ? null : new MarbleSourceWord { word = word.Word, pos = word.POS };
		}

		/// <summary>The token of an enhanced resource linked to a source word (its 14-digit reference); null when there is none.</summary>
		public virtual MarbleTokenJS FindMarbleToken(string project, string wordRef) => TokenJS(Marble(project)?.FindToken(wordRef));

		/// <summary>A semantic domain of the lexicon of the book's testament; null when there is none.</summary>
		SemanticLexicalDomain Domain(string book, string domainId) =>
			MarbleDataAccess.Default.GetLexicon(Canon.BookIdToNumber(book))?.GetSemanticDomains()?.GetDomain(domainId) as SemanticLexicalDomain;

		public virtual MarbleSemanticLexicalDomainJS GetMarbleSemanticDomain(string book, string domainId) => DomainJS(Domain(book, domainId));

		static MarbleSemanticLexicalDomainJS DomainJS(SemanticLexicalDomain domain)
		{
			return domain == null ? null : new MarbleSemanticLexicalDomainJS
			{
				code = domain.Code,
				domainId = domain.DomainId,
				domainRange = domain.DomainRange,
				level = domain.Level,
				semanticDomainLocalizations = domain.SemanticDomainLocalizations?.Select(localization => new MarbleSemanticDomainLocalizations
				{
					languageCode = localization.LanguageCode,
					label = localization.Label,
					description = localization.Description,
					opposite = localization.Opposite,
					comment = localization.Comment,
				}).ToArray(),
				parent = DomainJS(domain.Parent as SemanticLexicalDomain),
				subDomains = domain.GetSubDomains().Select(subDomain => subDomain.DomainId).ToArray(),
			};
		}

		/// <summary>The senses of the lexicon's entries in a semantic domain, with their senses in a language; null for an unknown domain.</summary>
		public virtual IEnumerable<MarbleSelectedSenseJS> FindMarbleDomainEntries(string book, string domainId, string languageCode)
		{
			SemanticLexicalDomain domain = Domain(book, domainId);
			// Domain found a lexicon for this book, so GetLexicon gives one here too.
			return domain == null ? null : MarbleDataAccess.Default.GetLexicon(Canon.BookIdToNumber(book)).FindDomainEntries(domain)
				.Select(sense => new MarbleSelectedSenseJS
				{
					lemma = sense.Lemma,
					entry = EntryJS(sense.Entry, languageCode),
					homographIndex = sense.HomographIndex,
					senseIndex = sense.SenseIndex,
				}).ToList();
		}
		#endregion
	}
}
