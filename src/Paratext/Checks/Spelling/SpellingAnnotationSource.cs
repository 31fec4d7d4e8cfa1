using System.Collections.Generic;
using Paratext.Data;
using Paratext.Data.Checking.Spelling;
using Paratext.Data.Linguistics;
using SIL.Scripture;

namespace Paratext.Checks.Spelling
{
	/// <summary>Marks the words of a verse that the project's spelling states say are wrong (read again for each chapter annotated).</summary>
	public class SpellingAnnotationSource : AnnotationSource
	{
		readonly ScrText _scrText;
		SpellingStatuses _statuses;
		CharacterCategorizer _categorizer;

		public SpellingAnnotationSource(ScrText scrText)
		{
			_scrText = scrText;
		}

		/// <summary>Reads the project's spelling states and how its language's characters make words.</summary>
		public void Setup()
		{
			_statuses = SpellingStatuses.Get(_scrText);
			_categorizer = _scrText.CharacterCategorizer;
		}

		/// <summary>
		/// Reads the spelling states again for each set of verses, so edits to them show.
		/// GetAnnotations needs this to have run first, since _statuses is null until then.
		/// </summary>
		public override void AssignVerses(ScrText scrText, List<VerseRef> verses) => Setup();

		public override IEnumerable<Annotation> GetAnnotations(ScrText scrText, VerseRef verseRef, string verseUsfm)
		{
			// Each word's Index is its offset in verseUsfm, which is what the selection's
			// StartPosition must be.
			foreach (StringRange word in new VerseParser(_categorizer).ParseWords(verseUsfm))
			{
				string text = word.Substring(verseUsfm);
				// Looks the word up in lower case (in the project's culture), so a capitalized
				// word gets the status of its lower-case form. Only the Wrong state is marked.
				if (_statuses.GetSpellingStatus(_categorizer.ToLower(text)).State == SpellingStates.Wrong)
					yield return new Annotation(new ScriptureSelection(verseRef, text, word.Index), "spelling");
			}
		}

		public override bool MaintainSelectionsOnWordBoundaries() => true;

		public override string GetCss(double zoom) => ".annot.spelling { text-decoration: underline wavy red; }";
	}
}
