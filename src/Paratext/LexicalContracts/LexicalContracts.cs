using System.Collections;
using System.Collections.Generic;
using System.Linq;

// Callers import Paratext.LexicalContracts for the lexemes of a word's analysis.
namespace Paratext.LexicalContracts
{
	/// <summary>What a lexeme is: a whole word, or a part of a word's analysis.</summary>
	public enum LexemeType
	{
		Word,
		Prefix,
		Stem,
		Suffix,
		/// <summary>A prefix or suffix that a word's root takes (analyses entered here have none).</summary>
		RootPrefix,
		RootSuffix,
	}

	/// <summary>A lexeme: its type and its form. Its id, "Type:Form", names it in the lexicon and the interlinear data.</summary>
	public class Lexeme
	{
		public Lexeme(LexemeType type, string form)
		{
			Type = type;
			Form = form;
		}

		public LexemeType Type { get; }

		public string Form { get; }

		/// <summary>
		/// Uses the enum name, so renaming a LexemeType value changes every id: Stem "do" gives
		/// "Stem:do".
		/// </summary>
		public string Id => Type + ":" + Form;

		public override string ToString() => Form;
	}

	/// <summary>
	/// A word cut into lexemes: its prefixes, its stem and its suffixes. Written, a prefix ends with a hyphen and a suffix
	/// begins with one, separated by spaces: "un- do -ing".
	/// </summary>
	public class WordAnalysis : IEnumerable<Lexeme>
	{
		readonly List<Lexeme> _lexemes;

		public WordAnalysis(IEnumerable<Lexeme> lexemes)
		{
			// Copied, so later changes to the source sequence don't change the analysis.
			_lexemes = lexemes.ToList();
		}

		/// <summary>The word the analysis makes: its lexemes' forms joined.</summary>
		public string Word => string.Concat(_lexemes);

		public IEnumerator<Lexeme> GetEnumerator() => _lexemes.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// Prefix "un", stem "do" and suffix "ing" give "un- do -ing", and Word gives "undoing".
		/// Root prefixes and suffixes get no hyphen.
		/// </summary>
		public override string ToString() => string.Join(" ",
			_lexemes.Select(l => l.Type == LexemeType.Prefix ? l.Form + "-" : l.Type == LexemeType.Suffix ? "-" + l.Form : l.Form));
	}
}
