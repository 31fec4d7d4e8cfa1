using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NetLoc;
using Paratext.LexicalContracts;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// A project's lexical analyser: its lexicon, and the analyses entered for its words (kept in WordAnalyses.xml in its
	/// folder, each word in lower case with its analyses, the last entered last). It guesses a word's analysis from the
	/// prefixes, stems and suffixes of the analyses entered.
	/// </summary>
	public class ParatextLexicalAnalyser
	{
		const string FileName = "WordAnalyses.xml";
		/// <summary>
		/// One analyser per ScrText instance, shared by every caller. The map is touched only under
		/// its own lock.
		/// </summary>
		static readonly Dictionary<ScrText, ParatextLexicalAnalyser> _analysers = new Dictionary<ScrText, ParatextLexicalAnalyser>();
		readonly ScrText _scrText;
		readonly Dictionary<string, List<string>> _analyses = new Dictionary<string, List<string>>();

		ParatextLexicalAnalyser(ScrText scrText)
		{
			_scrText = scrText;
			Lexicon = new Lexicon(scrText);
			if (scrText.FileManager.Exists(FileName))
			{
				foreach (XElement word in XDocument.Parse(scrText.FileManager.ReadAllText(FileName)).Root.Elements("Word"))
					_analyses[(string)word.Attribute("Form")] = word.Elements("Analysis").Select(a => a.Value).ToList();
			}
		}

		public static ParatextLexicalAnalyser Get(ScrText scrText)
		{
			lock (_analysers)
			{
				if (!_analysers.TryGetValue(scrText, out ParatextLexicalAnalyser analyser))
					_analysers[scrText] = analyser = new ParatextLexicalAnalyser(scrText);
				return analyser;
			}
		}

		/// <summary>The project's analyser, with <paramref name="reload"/> read again from its files.</summary>
		public static ParatextLexicalAnalyser Get(ScrText scrText, bool reload)
		{
			// This only drops the cached analyser. Callers that still hold the old one keep its
			// data and don't see the files read again.
			if (reload)
			{
				lock (_analysers)
					_analysers.Remove(scrText);
			}
			return Get(scrText);
		}

		public Lexicon Lexicon { get; }

		/// <summary>
		/// A null word counts as the empty word.
		/// </summary>
		string Lower(string word) => _scrText.CharacterCategorizer.ToLower(word ?? "");

		/// <summary>The analyses entered for a word, the last entered last.</summary>
		public IEnumerable<WordAnalysis> GetWordAnalyses(string word) =>
			_analyses.TryGetValue(Lower(word), out var analyses) ? analyses.Select(ParseAnalysis).ToList() : new List<WordAnalysis>();

		/// <summary>The analyses of a word made of a known stem with a known prefix, suffix or both.</summary>
		public IEnumerable<WordAnalysis> GuessWordAnalyses(string word)
		{
			word = Lower(word);
			// Every lexeme of every analysis entered. This throws if an entered analysis no longer
			// passes ValidateAnalysis.
			var known = _analyses.Values.SelectMany(a => a).SelectMany(ParseAnalysis).ToList();
			var stems = new HashSet<string>(known.Where(l => l.Type == LexemeType.Stem).Select(l => l.Form));
			var guesses = new List<WordAnalysis>();
			// Forms always includes "", so a word with no prefix, no suffix or neither is tried
			// too.
			foreach (string prefix in Forms(known, LexemeType.Prefix).Where(word.StartsWith))
			{
				// An empty prefix with an empty suffix is skipped, because a bare stem is a known
				// analysis rather than a guess. The length test leaves a stem of at least one
				// character. For example, "unkind" with prefix "un" and suffix "" gives the stem
				// "kind".
				foreach (string suffix in Forms(known, LexemeType.Suffix).Where(s => (prefix + s).Length > 0 && word.Length > prefix.Length + s.Length && word.EndsWith(s)))
				{
					string stem = word.Substring(prefix.Length, word.Length - prefix.Length - suffix.Length);
					if (stems.Contains(stem))
					{
						// Empty forms are left out, so a guess has only the parts it found.
						guesses.Add(new WordAnalysis(new[] { new Lexeme(LexemeType.Prefix, prefix), new Lexeme(LexemeType.Stem, stem),
							new Lexeme(LexemeType.Suffix, suffix) }.Where(l => l.Form.Length > 0)));
					}
				}
			}
			return guesses;
		}

		/// <summary>The forms of a type among the lexemes, and the empty form.</summary>
		static IEnumerable<string> Forms(IEnumerable<Lexeme> lexemes, LexemeType type) =>
			new[] { "" }.Concat(lexemes.Where(l => l.Type == type).Select(l => l.Form)).Distinct().ToList();

		static Lexeme ToLexeme(string part)
		{
			// "un-" is a prefix and "-ing" a suffix. A lone "-" is both, and gets an empty form,
			// which ValidateAnalysis rejects.
			bool prefix = part.EndsWith("-"), suffix = part.StartsWith("-");
			return new Lexeme(prefix ? LexemeType.Prefix : suffix ? LexemeType.Suffix : LexemeType.Stem, prefix && suffix ? "" : part.Trim('-'));
		}

		/// <summary>
		/// Why a written analysis is wrong, or null when it is right: each part a prefix ("un-"), a stem or a suffix ("-ing")
		/// made of the language's word-forming characters, one stem, the prefixes before it and the suffixes after it.
		/// </summary>
		public string ValidateAnalysis(string text)
		{
			// A null separator array splits on white space. Null or blank text has no parts and
			// ends at "needs a stem".
			string[] parts = (text ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			CharacterCategorizer categorizer = _scrText.CharacterCategorizer;
			LexemeType last = LexemeType.Prefix;
			bool hasStem = false;
			foreach (string part in parts)
			{
				Lexeme lexeme = ToLexeme(part);
				if (lexeme.Form.Length == 0 || !lexeme.Form.All(c => categorizer.IsWordFormingCharacter(c) || categorizer.IsWordMedialPunctuation(c)))
					return string.Format(Localizer.Str("'{0}' is not a prefix, stem or suffix"), part);
				// Types may only rise from part to part, in LexemeType's own order, and a second
				// stem is out of place.
				if (lexeme.Type < last || lexeme.Type == LexemeType.Stem && hasStem)
					return string.Format(Localizer.Str("'{0}' is out of place: the prefixes come before the one stem, the suffixes after it"), part);
				last = lexeme.Type;
				hasStem |= last == LexemeType.Stem;
			}
			return hasStem ? null : Localizer.Str("An analysis needs a stem");
		}

		/// <summary>A written analysis (see ValidateAnalysis), its forms in lower case; throws when it is wrong.</summary>
		public WordAnalysis ParseAnalysis(string text)
		{
			string error = ValidateAnalysis(text);
			if (error != null)
				throw new ArgumentException(error);
			// Parts are lowered only after checking them in the case they were written.
			return new WordAnalysis(text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(p => ToLexeme(Lower(p))));
		}

		/// <summary>Enters an analysis of a word (as its last); throws when the analysis is wrong or its forms don't make the word.</summary>
		public void AddWordAnalysis(string word, string text)
		{
			WordAnalysis analysis = ParseAnalysis(text);
			// The word is compared in lower case because the analysis's forms are lowered.
			if (analysis.Word != Lower(word))
				throw new ArgumentException(string.Format(Localizer.Str("'{0}' does not split the word '{1}'"), text, word));
			if (!_analyses.TryGetValue(Lower(word), out var analyses))
				_analyses[Lower(word)] = analyses = new List<string>();
			// Removing first keeps one copy and moves a repeated analysis to the end, as the last
			// entered.
			analyses.Remove(analysis.ToString());
			analyses.Add(analysis.ToString());
			Save();
		}

		public void RemoveWordAnalysis(string word, string text)
		{
			if (_analyses.TryGetValue(Lower(word), out var analyses))
				analyses.Remove(ValidateAnalysis(text) == null ? ParseAnalysis(text).ToString() : text);
			Save();
		}

		void Save()
		{
			// Words whose analyses were all removed are not written.
			_scrText.FileManager.WriteAllText(FileName, new XElement("WordAnalyses", _analyses.Where(w => w.Value.Count > 0).OrderBy(w => w.Key)
				.Select(w => new XElement("Word", new XAttribute("Form", w.Key), w.Value.Select(a => new XElement("Analysis", a))))).ToString());
		}
	}
}
