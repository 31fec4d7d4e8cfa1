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

		public SpellingAnnotationSource(ScrText scrText)
		{
			_scrText = scrText;
		}

		/// <summary>Reads the project's spelling states.</summary>
		public void Setup() => _statuses = SpellingStatuses.Get(_scrText);

		public override void AssignVerses(ScrText scrText, List<VerseRef> verses) => Setup();

		public override IEnumerable<Annotation> GetAnnotations(ScrText scrText, VerseRef verseRef, string verseUsfm)
		{
			CharacterCategorizer categorizer = _scrText.CharacterCategorizer;
			foreach (StringRange word in new VerseParser(categorizer).ParseWords(verseUsfm))
			{
				string text = word.Substring(verseUsfm);
				if (_statuses.GetSpellingStatus(categorizer.ToLower(text)).State == SpellingStates.Wrong)
					yield return new Annotation(new ScriptureSelection(verseRef, text, word.Index), "spelling");
			}
		}

		public override bool MaintainSelectionsOnWordBoundaries() => true;

		public override string GetCss(double zoom) => ".annot.spelling { text-decoration: underline wavy red; }";
	}
}
