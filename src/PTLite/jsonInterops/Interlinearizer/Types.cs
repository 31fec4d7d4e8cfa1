/*
 * Defines the JSON shapes for interlinear glossing: verse data requests and updates, glossary and
 * lexicon lookups and edits, and the verse data itself. Requests grow by inheritance, so an update
 * carries everything its request does plus the new verse data. Verse data lists ranges, clusters
 * of lexemes over a range, and punctuation with text before and after it.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace PTLite.jsonInterops.Interlinearizer {
	[Preserve (AllMembers = true)]
	public class InterlinearVerseDataRequest : ProjectBookChapterVerse {
		public string glossLanguage;
	}
	[Preserve (AllMembers = true)]
	public class InterlinearVerseDataUpdate : InterlinearVerseDataRequest {
		public InterlinearVerseData verseData;
	}
	[Preserve (AllMembers = true)]
	public class GlossaryEntriesRequest {
		public string project;
		public string glossLanguage;
	}
	[Preserve (AllMembers = true)]
	public class LexiconEntriesRequest {
		public string project;
		public string glossLanguage;
		public string word;
		public string lexemeType;
	}
	[Preserve (AllMembers = true)]
	public class LexiconEntry : LexiconEntriesRequest {
		public string gloss;
	}
	[Preserve (AllMembers = true)]
	public class GlossaryEntry {
		public string form;
		public string type;
		public IEnumerable<string> gloss;
	}
	[Preserve (AllMembers = true)]
	public class GlossaryEntrySpec {
		public string project;
		public string glossLanguage;
		public string form;
		public string oldGloss;
		public string type;
		public string updatedGloss;
	}
	/// <summary>
	/// Base for TextRange and PunctuationRange; index and length are plain ints with no bound
	/// checked here.
	/// </summary>
	[Preserve (AllMembers = true)]
	public class Range {
		public int index;
		public int length;
		public bool hidden;
		public string paragraphMarker;
		public string marker;
		public string data;
	}
	[Preserve (AllMembers = true)]
	public class TextRange : Range {
		public string text;
	}
	[Preserve (AllMembers = true)]
	public class PunctuationRange : Range {
		public string punctuation;
	}
	[Preserve (AllMembers = true)]
	public class Lexeme {
		/// <summary>
		/// The id packs type and form around a colon, so X:y gives type X and form y.
		/// </summary>
		public string id;
		public string gloss;

		public string GetLexemeForm () {
			// Takes only the second segment, so a:b:c yields b; an id without a colon throws
			// IndexOutOfRangeException, and a null id throws NullReferenceException.
			return id.Split (':')[1];
		}

		public string GetLexemeType () {
			return id.Split(':')[0];
		}
	}
	[Preserve (AllMembers = true)]
	public class Cluster {
		public Range range;
		public IEnumerable<Lexeme> lexemes;
		public bool excluded;
		public bool suggestion;
	}
	[Preserve (AllMembers = true)]
	public class Punctuation {
		public Range range;
		public string beforeText;
		public string afterText;
	}
	[Preserve (AllMembers = true)]
	public class InterlinearVerseData {
		public string hash;
		public IEnumerable<Range> ranges;
		public IEnumerable<Cluster> clusters;
		public IEnumerable<Punctuation> punctuation;
	}
}
