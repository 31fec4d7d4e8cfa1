using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SIL.Reflection;
using SIL.Scripture;
using Paratext.Data;
using Paratext.Data.DerivedTranslation;
using Paratext.Data.Users;

namespace Paratext.Base.DerivedTranslation
{
	/// <summary>
	/// Manages a Scripture text that is a derived translation
	/// </summary>
	public sealed class DerivedTranslationManager : IGetText
	{
		public event Action<ScrText> StatusUpdated;

		/// <summary>
		/// Empty accessors: subscribing has no effect, and the event never fires.
		/// </summary>
		public event EventHandler<TextChangedEventArgs> TextChanged
		{
			add { }
			remove { }
		}

		private readonly object usfmPane;
		private readonly ScrText derivedScrText;
		private readonly ScrText baseScrText;
		private readonly DerivedTranslationVerseFile derivedStatusFile;

		/// <summary>
		/// Creates a new instance of the DerivedTranslationManager
		/// </summary>
		/// <exception cref="ArgumentException">Thrown when the scripture text passed has no base Scripture text</exception>
		public DerivedTranslationManager(ScrText derivedScrText) : this(derivedScrText, null)
		{
		}

		/// <summary>
		/// Creates a new instance of the DerivedTranslationManager
		/// </summary>
		/// <exception cref="ArgumentException">Thrown when the scripture text passed has no base Scripture text</exception>
		public DerivedTranslationManager(ScrText derivedScrText, object usfmPane)
		{
			// The base text is checked before any field is set, so a failed construction leaves
			// nothing half-built.
			baseScrText = derivedScrText.Settings.TranslationInfo.BaseScrText;
			if (baseScrText == null)
			{
				throw new ArgumentException("Derived Scripture text must have a valid base translation");
			}

			this.derivedScrText = derivedScrText;
			this.usfmPane = usfmPane;
			derivedStatusFile = DerivedTranslationVerseFile.Get(derivedScrText);
		}

		public ScrText DerivedScrText => derivedScrText;

		public ScrText BaseScrText => baseScrText;

		/// <summary>
		/// For a given verse, returns the previous verse where the derived text does not at exactly least the base text in content.
		/// Returns null, if all the verses before it have exactly the same content as the base text
		/// </summary>
		public VerseRef? GetPrevUnfinishedVerse(VerseRef reference)
		{
			// Walks backward. When the references differ, the later one, nearer the given verse,
			// is chosen.
			return GetNextUnfinishedReference(
				derivedScrText.Parser.VerseUsfmBefore(reference),
				baseScrText.Parser.VerseUsfmBefore(reference),
				(dv, bv) => dv > bv);
		}

		/// <summary>
		/// For the a given verse, returns the next verse where the derived text does not at exactly least the base text in content.
		/// Returns null, if all the verses after it have exactly the same content as the base text
		/// </summary>
		public VerseRef? GetNextUnfinishedVerse(VerseRef reference)
		{
			// when dealing with verse bridges we will call getting the next unfinished verse by checking the first verse in the verse bridge
			// which would get us the same verse we are currently on. We instead want to get the next unfinished verse after that check.
			reference = reference.AllVerses().Last();

			// Walks forward. When the references differ, the earlier one is chosen.
			return GetNextUnfinishedReference(
				derivedScrText.Parser.VerseUsfmAfter(reference),
				baseScrText.Parser.VerseUsfmAfter(reference),
				(dv, bv) => dv < bv);
		}

		/// <summary>
		/// Marks a book and all the chapters and verses in it as done. Internally this marks all verses in the book
		/// as finished even if they don't exist as verses. For example, when you mark book for Job as finished
		/// then verse Job 42:17 will be marked as done in the status file even though it doesn't exist in the current
		/// version of the Scripture text
		/// </summary>
		public void MarkBookAsFinished(VerseRef bookReference)
		{
			// Cloned so the caller's reference is unchanged. Verse 1:0 covers the book's content
			// before its first verse.
			var reference = bookReference.Clone();
			reference.ChapterNum = 1;
			reference.VerseNum = 0;
			// Only exact base references are marked. The status file is saved once, at the end.
			MarkAsFinishedInternal(reference, derivedScrText.Parser.GetVerseTokens(reference, true, true), false);

			var entireCurrentBookUsfmTokens = derivedScrText.Parser.GetUsfmTokens(reference.BookNum);
			foreach (var token in entireCurrentBookUsfmTokens)
			{
				if (token.Type == UsfmTokenType.Chapter)
				{
					// A chapter marker resets the verse to 0, so each chapter's opening content is
					// marked too.
					reference.Chapter = token.Data;
					reference.VerseNum = 0;
					MarkAsFinishedInternal(reference, derivedScrText.Parser.GetVerseTokens(reference, true, true), false);
				}
				else if (token.Type == UsfmTokenType.Verse)
				{
					reference.Verse = token.Data;
					MarkAsFinishedInternal(reference, derivedScrText.Parser.GetVerseTokens(reference, true, true), false);
				}
			}
			derivedStatusFile.Save();
			OnStatusUpdated();
		}

		/// <summary>
		/// Marks a chapter and all the verses in it as done. Internally marks all verses in the chapter
		/// as matching the base even if the verses don't exist.
		/// </summary>
		public void MarkChapterAsFinished(VerseRef chapReference)
		{
			// Without edit permission nothing is marked. Verse 32767 as the end takes in every
			// verse of the chapter.
			if (!derivedScrText.Permissions.CanEdit(chapReference.BookNum, chapReference.ChapterNum, null, PermissionSet.Paratext))
				return;
			
			MarkRangeAsFinished(new VerseRef(chapReference.BookNum, chapReference.ChapterNum, 0, chapReference.Versification),
				new VerseRef(chapReference.BookNum, chapReference.ChapterNum, 32767, chapReference.Versification));
		}

		/// <summary>
		/// Marks a verse as the same as the base Scripture text
		/// </summary>
		public void MarkAsFinished(VerseRef reference)
		{
			// A single verse accepts an inexact base reference, such as a bridge in the base.
			MarkAsFinishedInternal(reference, GetDerivedVerseTokens(reference, null, false), true);
			derivedStatusFile.Save();
			OnStatusUpdated();
		}

		/// <summary>
		/// Marks all the verses in the given verse range as matching the base Scripture text
		/// </summary>
		public void MarkRangeAsFinished(VerseRef startRef, VerseRef endRef)
		{
			var startUsfm = derivedScrText.GetText(startRef.BookNum);
			var tokens = UsfmToken.Tokenize(derivedScrText, startRef.BookNum, startUsfm);
			foreach (VerseTokens vt in derivedScrText.Parser.GetVerseTokensList(tokens, startRef, endRef, true))
				MarkAsFinishedInternal(vt.VerseRef, vt, false);
			derivedStatusFile.Save();
			OnStatusUpdated();
		}

		/// <summary>
		/// Clears the status of all verses within a given range
		/// </summary>
		public void ClearRange(VerseRef startRef, VerseRef endRef)
		{
			var startUsfm = derivedScrText.GetText(startRef.BookNum);
			var tokens = UsfmToken.Tokenize(derivedScrText, startRef.BookNum, startUsfm);
			foreach (VerseTokens vt in derivedScrText.Parser.GetVerseTokensList(tokens, startRef, endRef, true))
			{
				derivedStatusFile.ClearStatus(vt.VerseRef);
			}

			derivedStatusFile.Save();
			OnStatusUpdated();
		}

		/// <summary>
		/// Clears the status entry for the entire book. The book is determined by the given verse reference
		/// </summary>
		public void ClearStatusOnBook(VerseRef bookReference)
		{
			var reference = bookReference.Clone();
			reference.ChapterNum = 1;
			reference.VerseNum = 0;
			derivedStatusFile.ClearStatus(reference);
			
			var entireCurrentBookUsfmTokens = derivedScrText.Parser.GetUsfmTokens(reference.BookNum);
			foreach (var token in entireCurrentBookUsfmTokens)
			{
				if (token.Type == UsfmTokenType.Chapter)
				{
					reference.Chapter = token.Data;
					reference.VerseNum = 0;
					derivedStatusFile.ClearStatus(reference);
				}
				else if (token.Type == UsfmTokenType.Verse)
				{
					reference.Verse = token.Data;
					derivedStatusFile.ClearStatus(reference);
				}
			}

			derivedStatusFile.Save();
			OnStatusUpdated();
		}

		/// <summary>
		/// Clears the status of all verses within given chapter
		/// </summary>
		public void ClearStatusOnChapter(VerseRef chapterReference)
		{
			if (!derivedScrText.Permissions.CanEdit(chapterReference.BookNum, chapterReference.ChapterNum, null, PermissionSet.Paratext))
				return;
			
			// Clears verses 0 through 998 of the chapter.
			ClearRange(new VerseRef(chapterReference.BookNum, chapterReference.ChapterNum, 0, chapterReference.Versification), new VerseRef(chapterReference.BookNum, chapterReference.ChapterNum, 998, chapterReference.Versification));
		}

		/// <summary>
		/// Clears the status entry for a specified verse
		/// </summary>
		public void ClearStatus(VerseRef reference)
		{
			derivedStatusFile.ClearStatus(reference);
			derivedStatusFile.Save();
			OnStatusUpdated();
		}

		/// <summary>
		/// Gets the translation status for the verse
		/// </summary>
		public TranslationStatus GetStatus(VerseRef reference, string derivedUsfm)
		{
			// An empty verse becomes an empty token list, and a missing verse gives null.
			var derivedVerseTokens = GetVerseTokensForNonEmptyVerse(GetDerivedVerseTokens(reference, derivedUsfm, true));
			string normalizedUsfm = derivedVerseTokens?.Usfm;
			var baseUsfm = GetBaseUsfm(reference, out var exactReferenceInBase, out var foundAllReferencesInBase);

			// The status is looked up first with the trailing whitespace trimmed off the usfm, since verses can end
			// with a bit of whitespace after the last token and still be "finished". When that gives the unknown
			// result, the untrimmed usfm is tried as well.
			string trimmedUsfm = normalizedUsfm?.TrimEnd();
			var derivedStatus = (TranslationStatus)ReflectionHelper.GetResult(derivedStatusFile, "GetStatus",
				new object[] { reference, trimmedUsfm, baseUsfm, exactReferenceInBase, foundAllReferencesInBase });
			if (derivedStatus == TranslationStatus.Unknown)
			{
				var normalizedResult = (TranslationStatus)ReflectionHelper.GetResult(derivedStatusFile, "GetStatus",
					new object[] { reference, normalizedUsfm, baseUsfm, exactReferenceInBase, foundAllReferencesInBase });
				// When both lookups give Unknown, Unknown is returned.
				if (normalizedResult != TranslationStatus.Unknown)
				{
					return normalizedResult;
				}
			}

			return derivedStatus;
		}

		/// <summary>
		/// Merges the base text stored when verses were marked finished with the current base text,
		/// in verse order. Stored text wins on the same reference. Both sequences are taken as
		/// ascending.
		/// </summary>
		public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			var sb = new StringBuilder();

			var storedBaseUsfmEnumerator = derivedStatusFile.GetStoredBaseUsfm(vref, singleChapter, derivedScrText.Settings.Versification).GetEnumerator();
			var baseVersesEnumerator = baseScrText.Parser.VerseUsfm(vref, singleChapter, doMapIn).GetEnumerator();
			var hasBase = baseVersesEnumerator.MoveNext();
			var hasStored = storedBaseUsfmEnumerator.MoveNext();
			VerseRef lastCompletedVerse = default;
			while (hasBase || hasStored)
			{
				if (!hasBase)
				{
					sb.Append(storedBaseUsfmEnumerator.Current.Usfm);
					hasStored = storedBaseUsfmEnumerator.MoveNext();
				}
				else if (!hasStored)
				{
					// Once the stored text runs out, a base verse overlapping the last stored one
					// is skipped. For example, stored bridge 1-3 drops base verse 2.
					if (!baseVersesEnumerator.Current.VerseRef.OverlapsAny(lastCompletedVerse))
					{
						sb.Append(baseVersesEnumerator.Current.Usfm);
					}
					hasBase = baseVersesEnumerator.MoveNext();
				}
				else
				{
					var baseRef = baseVersesEnumerator.Current.VerseRef;
					var storedRef = storedBaseUsfmEnumerator.Current.VerseRef;
					int cmp = baseRef.CompareTo(storedRef);
					if (cmp == 0)
					{
						sb.Append(storedBaseUsfmEnumerator.Current.Usfm);
						lastCompletedVerse = storedRef;
						hasStored = storedBaseUsfmEnumerator.MoveNext();
						hasBase = baseVersesEnumerator.MoveNext();
					}
					else if (cmp < 0)
					{
						// A base verse is skipped when it overlaps the last stored verse or the
						// coming one, since the stored text supplies it.
						if (!baseRef.OverlapsAny(lastCompletedVerse, storedRef))
						{
							sb.Append(baseVersesEnumerator.Current.Usfm);
						}
						hasBase = baseVersesEnumerator.MoveNext();
					}
					else
					{
						// A stored verse with no base verse at its place is still written.
						sb.Append(storedBaseUsfmEnumerator.Current.Usfm);
						lastCompletedVerse = storedRef;
						hasStored = storedBaseUsfmEnumerator.MoveNext();
					}
				}
			}
			return sb.ToString();
		}

		private VerseTokens GetDerivedVerseTokens(VerseRef reference, string usfm, bool usfmIsSingleVerse)
		{
			// With no usfm, the verse is read from the project. Otherwise the given text is
			// tokenized, and the verse is cut out of it unless it already holds just that verse.
			if (usfm == null)
			{
				return derivedScrText.Parser.GetVerseTokens(reference, true, true);
			}

			var tokens = UsfmToken.Tokenize(derivedScrText, reference.BookNum, usfm);
			if (!usfmIsSingleVerse)
			{
				return derivedScrText.Parser.GetVerseTokens(tokens, reference, true);
			}

			return new VerseTokens(reference, tokens);
		}

		private void OnStatusUpdated()
		{
			StatusUpdated?.Invoke(derivedScrText);
		}

		/// <summary>
		/// Gets the base Usfm at the given reference, if possible
		/// </summary>
		/// <param name="reference">The reference we are interested in</param>
		/// <param name="exactReferenceInBase">Set to true if exactly the reference provided exists in the base</param>
		/// <param name="foundAllReferencesInBase">Set to true if we found all the references provided in the base</param>
		private string GetBaseUsfm(VerseRef reference, out bool exactReferenceInBase, out bool foundAllReferencesInBase)
		{
			// For reference 3-4 with base verses 3 and 4, the count is 2, so the result is
			// inexact. For a base bridge 3-5, verse 5 isn't in the set, so missingVersesInRange is
			// set and the result is again inexact.
			var baseTokens = baseScrText.Parser.GetUsfmTokens(reference, true, true);
			var baseVerseTokensList = baseScrText.Parser.GetVerseTokensList(baseTokens, reference, reference, false);

			// For verse bridges, we need to concatenate the usfm and verse references for each verse in the verse bridge
			var baseBuilder =  new StringBuilder();
			var verseRefCount = 0;
			bool missingVersesInRange = false;
			// Every verse of the reference. Each one found in the base is removed.
			var notFoundVerses = new HashSet<VerseRef>(reference.AllVerses());
			foreach (var baseUsfmTokens in baseVerseTokensList)
			{
				if (VerseRef.AreOverlappingVersesRanges(baseUsfmTokens.VerseRef, reference))
				{
					verseRefCount++;

					// some elements might not be the exact same reference or complete verse (there might be partial verse/leftover content in the verse token list)
					// so we check the set with all the verses to make sure all verses in the reference are found
					foreach (var verse in baseUsfmTokens.VerseRef.AllVerses())
					{
						if (!notFoundVerses.Remove(verse))
						{
							missingVersesInRange = true;				// when derived/base has an overlapping ref it can throw off exactReferenceInBase below, use a flag to account for that
						}
					}

					if (!baseUsfmTokens.Tokens.Any(t=>t.Type == UsfmTokenType.Text))
					{
						continue; // skip any verses that don't have any tokens, they live as parts of the verse bridge range of other verses
					}

					baseBuilder.Append(baseUsfmTokens.Usfm);
				}
			}

			foundAllReferencesInBase = notFoundVerses.Count == 0;
			exactReferenceInBase = verseRefCount == 1 && foundAllReferencesInBase && !missingVersesInRange;
			// Null when no base verse overlaps. Empty when the overlapping ones have no text.
			return verseRefCount == 0 ? null : baseBuilder.ToString();
		}

		private static VerseTokens GetVerseTokensForNonEmptyVerse(VerseTokens tokens)
		{
			if (tokens == null)
			{
				return null;
			}

			var nonEmptyVerse = tokens.Tokens.Any(t => t.Type == UsfmTokenType.Text);
			if (!nonEmptyVerse)
			{
				// For missing verses, we need to return an empty token so that the base usfm checks properly
				// Otherwise, the existing token will be the missing verse lookup which won't match
				return new VerseTokens(tokens.VerseRef, new List<UsfmToken>());
			}
			return tokens;
		}

		private void MarkAsFinishedInternal(VerseRef reference, VerseTokens derivedTokens, bool allowInexactBaseReferences)
		{
			// Nothing is marked without edit permission, or for a missing or empty derived verse.
			if (!derivedScrText.Permissions.CanEdit(reference.BookNum, reference.ChapterNum, null, PermissionSet.Paratext))
				return;
			derivedTokens = GetVerseTokensForNonEmptyVerse(derivedTokens);
			if (derivedTokens == null || derivedTokens.Tokens.Count == 0)
				return;

			var baseUsfm = GetBaseUsfm(reference, out var exactReferenceInBase, out var foundAllReferencesInBase);
			// Marks only when the base has text and covers every verse, and, unless inexact
			// references are allowed, matches the reference exactly.
			if (!string.IsNullOrEmpty(baseUsfm) && foundAllReferencesInBase && (allowInexactBaseReferences || exactReferenceInBase ))
			{
				// The derived usfm is stored in Unicode composed form with U+200F right-to-left
				// marks removed.
				derivedStatusFile.MarkFinished(reference, derivedTokens.Usfm.Normalize().Replace("\x200F", ""), baseUsfm);
			}
		}

		/// <summary>
		/// Walks both texts in step. The first verse whose reference differs goes to the chooser.
		/// Otherwise the first verse whose status is unfinished is returned.
		/// </summary>
		private VerseRef? GetNextUnfinishedReference(IEnumerable<VerseUsfm> derivedEnumerable,
			IEnumerable<VerseUsfm> baseEnumerable, Func<VerseRef, VerseRef, bool> notEqualDerivedChoice)
		{
			var derivedEnumerator = derivedEnumerable.GetEnumerator();
			var baseEnumerator = baseEnumerable.GetEnumerator();
			while (derivedEnumerator.MoveNext() && derivedEnumerator.Current != null)
			{
				var derivedReference = derivedEnumerator.Current.VerseRef;
				if (!baseEnumerator.MoveNext() || baseEnumerator.Current == null)
				{
					return derivedReference;
				}
				var baseReference = baseEnumerator.Current.VerseRef;
				if (!derivedReference.Equals(baseReference))
				{
					return notEqualDerivedChoice(derivedReference, baseReference) ? derivedReference : baseReference;
				}
				if (GetStatus(derivedReference, null).IsUnfinished())
				{
					return derivedReference;
				}
			}

			// When the base has verses beyond the derived text, its next one is returned.
			// Otherwise the result is null.
			return baseEnumerator.MoveNext() ? baseEnumerator.Current?.VerseRef : default;
		}
	}
}
