/*
 * Turns pointed Hebrew and polytonic Greek text into Latin transliteration. HebrewTrans strips
 * cantillation marks and maps letters and points through an ordered pair table. The result is an
 * intermediate form with % for shewa, @ for maqaf and doubled letters for dagesh. An ordered chain
 * of regex and string replacements then rewrites it, and @ becomes a hyphen last. GreekTrans
 * strips bold and italic tags, composes the text, rewrites breathing diphthongs and nasal gamma,
 * then maps each character through a dictionary. Many rules treat a trailing hyphen-and-digits
 * suffix as the word end, and every regex goes through one locked cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

namespace Paratext.SourceLanguageTools
{
	public static class modTransliteration
	{
		/// <summary>
		/// Latin consonants of the intermediate form, dropped into regex character classes to mean
		/// "any consonant".
		/// </summary>
		private const string hebrewLetters = "ʾbgdhwzḥṭyklmnsʿpṣqrśšt";

		/// <summary>
		/// Null is treated as empty, and each step works on the output of the previous one, so
		/// reordering rules changes results. Example: kaf with dagesh and holem maps to "kkol", and
		/// the word-start doubling rule then reduces it to "kol".
		/// </summary>
		public static string HebrewTrans(string tString)
		{
			tString = RemoveHebrewAccents(tString ?? "");

			// A dagesh typed after the vowel is moved before the vowel
			tString = RegexReplace(tString, "([־|ֽ|א|ב|ג|ד|ה|ו|ז|ח|ט|י|ך|כ|ל|ם|מ|ן|נ|ס|ע|ף|פ|ץ|צ|ק|ר|ת])([ְ|ֱ|ֲ|ֳ|ִ|ֵ|ֶ|ַ|ָ|ֹ|ֻ])ּ", "$1ּ$2");

			// Map letters and points
			for (int i = 0; i < hebrewTransLookup.Length; i += 2)
				tString = tString.Replace(hebrewTransLookup[i], hebrewTransLookup[i + 1]);

			// Furtive patach under a final ayin is read before it
			tString = RegexReplace(tString, "ʿa$|ʿa(?=-\\d+$)", "aʿ");

			// Likewise for a final het
			tString = RegexReplace(tString, "\\u1e25a$|\\u1e25a(?=-\\d+$)", "aḥ");

			// Holem-vav and shureq after a consonant
			string heblet = hebrewLetters.Replace("y", "@");
			// Requiring a preceding consonant leaves a vav that opens a syllable as w; heblet,
			// built just above, is used only later by the tsere-yod and hireq-yod rules.
			tString = RegexReplace(tString, "([" + hebrewLetters + "])wo", "$1ô");
			tString = RegexReplace(tString, "([" + hebrewLetters + "])ww", "$1û");

			// Qamets before a doubled consonant is qamets hatuf
			tString = tString.Replace("ābb", "obb");
			tString = tString.Replace("āgg", "ogg");
			tString = tString.Replace("ādd", "odd");
			tString = tString.Replace("āzz", "ozz");
			tString = tString.Replace("āṭṭ", "oṭṭ");
			tString = tString.Replace("āyy", "oyy");
			tString = tString.Replace("ākk", "okk");
			tString = tString.Replace("āll", "oll");
			tString = tString.Replace("āmm", "omm");
			tString = tString.Replace("ānn", "onn");
			tString = tString.Replace("āss", "oss");
			tString = tString.Replace("āpp", "opp");
			tString = tString.Replace("āṣṣ", "oṣṣ");
			tString = tString.Replace("āqq", "oqq");
			tString = tString.Replace("āśś", "ośś");
			tString = tString.Replace("āšš", "ošš");
			tString = tString.Replace("ātt", "ott");
			// Qamets, consonant, shewa, then a dagesh-doubled letter: the shewa and the doubling
			// go in one step, so "āk%tt" becomes "okt".
			tString = RegexReplace(tString, "ā([" + hebrewLetters + "])%bb", "o$1b");
			tString = RegexReplace(tString, "ā([" + hebrewLetters + "])%gg", "o$1g");
			tString = RegexReplace(tString, "ā([" + hebrewLetters + "])%dd", "o$1d");
			tString = RegexReplace(tString, "ā([" + hebrewLetters + "])%kk", "o$1k");
			tString = RegexReplace(tString, "ā([" + hebrewLetters + "])%pp", "o$1p");
			tString = RegexReplace(tString, "ā([" + hebrewLetters + "])%tt", "o$1t");
			// The same closed syllable before any other consonant or @ keeps that letter and drops
			// the shewa: "āk%m" becomes "okm".
			tString = RegexReplace(tString, "ā([" + hebrewLetters + "])%([ʾ|h|w|z|ḥ|ṭ|y|l|m|n|s|ʿ|ṣ|q|r|ś|š|@])", "o$1$2");
			// A consonant followed directly by maqaf also closes the syllable: "āk@" becomes
			// "ok@".
			tString = RegexReplace(tString, "ā([" + hebrewLetters + "])(@)", "o$1$2");
			tString = RegexReplace(tString, "ā([" + hebrewLetters + "])ŏ", "o$1ŏ");  // Yet another style variant

			// Drop meteg marks
			tString = tString.Replace("!", "");

			// Then let's detect gemination and gemination-like instances of the following letters, so we can use single letters for those:
			tString = RegexReplace(tString, "(?<=[@% \u00A0])bb|^bb", "b");
			tString = RegexReplace(tString, "(?<=[@% \u00A0])gg|^gg", "g");
			tString = RegexReplace(tString, "(?<=[@% \u00A0])dd|^dd", "d");
			tString = RegexReplace(tString, "(?<=[@% \u00A0])kk|^kk", "k");
			tString = RegexReplace(tString, "(?<=[@% \u00A0])pp|^pp", "p");
			tString = RegexReplace(tString, "(?<=[@% \u00A0])tt|^tt", "t");
			// The remaining letters are reduced only at word start or after maqaf or a space,
			// never after %.
			tString = RegexReplace(tString, "(?<=[@ \u00A0])ll|^ll", "l");
			tString = RegexReplace(tString, "(?<=[@ \u00A0])mm|^mm", "m");
			tString = RegexReplace(tString, "(?<=[@ \u00A0])nn|^nn", "n");
			tString = RegexReplace(tString, "(?<=[@ \u00A0])qq|^qq", "q");
			tString = RegexReplace(tString, "(?<=[@ \u00A0])rr|^rr", "r");
			tString = RegexReplace(tString, "(?<=[@ \u00A0])ss|^ss", "s");
			tString = RegexReplace(tString, "(?<=[@ \u00A0])śś|^śś", "ś");
			tString = RegexReplace(tString, "(?<=[@ \u00A0])šš|^šš", "š");
			tString = RegexReplace(tString, "(?<=[@ \u00A0])ṭṭ|^ṭṭ", "ṭ");
			tString = RegexReplace(tString, "(?<=[@ \u00A0])ṣṣ|^ṣṣ", "ṣ");
			tString = RegexReplace(tString, "(?<=[@ \u00A0])ww|^ww", "w");
			tString = RegexReplace(tString, "(?<=[@ \u00A0])yy|^yy", "y");
			tString = RegexReplace(tString, "(?<=[@ \u00A0])zz|^zz", "z");

			// A silent shewa after a vowel and a consonant is dropped:
			tString = RegexReplace(tString, "([āaēeiôoûu][" + hebrewLetters + "])%([" + hebrewLetters + "])", "$1$2");
			// Then, if there's still a shewa at end of word, remove it:
			tString = RegexReplace(tString, "%$|%(?=-\\d+$)|%(?= +)", "");
			// Remaining shewas are vocal:
			tString = tString.Replace("%", "ǝ");

			// Word-initial vav before a consonant is shureq:
			tString = RegexReplace(tString, "((?<=[@ \u00A0])w|^w)([" + hebrewLetters + "])", "û$2");

			// Tsere-yod and hireq-yod become long vowels:
			tString = RegexReplace(tString, "ēy([" + heblet + "])", "ê$1");
			// heblet swaps y for @, so a doubled yod is left alone while yod before maqaf still
			// counts: "ʿiy@" becomes "ʿî@".
			tString = RegexReplace(tString, "iy([" + heblet + "])", "î$1");
			tString = RegexReplace(tString, "iy$|iy(?=-\\d+$)", "î");
			tString = RegexReplace(tString, "\\u0113y$|\\u0113y(?=-\\d+$)", "ê");

			// Maqaf becomes a hyphen:
			tString = tString.Replace("@", "-");

			// Clean up a known exception.
			tString = tString.Replace("yāṭbātāh", "yoṭbātāh");

			return tString;
		}

		/// <summary>
		/// Flat list of pairs, each Hebrew key followed by its replacement, applied in order by
		/// Replace over the whole string. Entries with dagesh or shin and sin dots come before the
		/// bare letters, so a letter with dagesh is replaced as a unit before its plain form can
		/// match. The earlier dagesh move keeps letter and dagesh next to each other for this.
		/// Tilde and underscore become spaces.
		/// </summary>
		private static readonly string[] hebrewTransLookup = new[]
		{
			// Shin and sin with dagesh and vowel:
			"שְּׁ", "ššְ", "שִּׁ", "ššִ", "שֶּׁ", "ššֶ", "שַּׁ", "ššַ", "שָּׁ", "ššָ", "שֹּׁ", "ššֹ", "שֻּׁ", "ššֻ", "שָּׂ", "śśָ", "שָּׂ", "śśָ", "שֹּׂ", "śśֹ",
			"שּׂ", "śś", "שּׂ", "śś", "שּׁ", "šš", "שּׁ", "šš", "שְׂ", "śְ", "שִׂ", "śִ", "שֵׂ", "śֵ", "שֶׂ", "śֶ", "שַׂ", "śַ", "שָׂ", "śָ", "שֹׂ", "śֹ",
			"שֻׂ", "śֻ", "שְׁ", "šְ", "שִׁ", "šִ", "שֵׁ", "šֵ", "שֶׁ", "šֶ", "שַׁ", "šַ", "שָׁ", "šָ", "שֹׁ", "šֹ", "שֻׁ", "šֻ",

			// Letters and points:
			"בּ", "bb", "גּ", "gg", "דּ", "dd", "הּ", "h", "וּ", "ww", "זּ", "zz", "טּ", "ṭṭ", "יּ", "yy",
			"כּ", "kk", "לּ", "ll", "מּ", "mm", "נּ", "nn", "סּ", "ss", "פּ", "pp", "צּ", "ṣṣ", "קּ", "qq",
			"רּ", "rr", "שׂ", "ś", "שׁ", "š", "תּ", "tt", "־", "@", "ֽ", "!", "א", "ʾ", "ב", "b", "ג", "g",
			"ד", "d", "ה", "h", "ו", "w", "ז", "z", "ח", "ḥ", "ט", "ṭ", "י", "y", "ך", "k", "כ", "k", "ל",
			"l", "ם", "m", "מ", "m", "ן", "n", "נ", "n", "ס", "s", "ע", "ʿ", "ף", "p", "פ", "p", "ץ", "ṣ",
			"צ", "ṣ", "ק", "q", "ר", "r", "ש", "", "ת", "t", "ְ", "%", "ֱ", "ĕ", "ֲ", "ă", "ֳ", "ŏ", "ִ", "i",
			"ֵ", "ē", "ֶ", "e", "ַ", "a", "ָ", "ā", "ֹ", "o", "ֻ", "u", "~", " ", "_", " "
		};

		/// <summary>
		/// Characters GreekTrans copies unchanged without a trace message: spaces, punctuation,
		/// digits, and the Latin letters produced by earlier rewrites, such as n and g from nasal
		/// gamma or h from breathing.
		/// </summary>
		private static readonly HashSet<char> greekCopyChars = new HashSet<char>
		{
			' ', '\u2003', '-', ',', '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', '(', 'D', 'C', ')', '…', '[', ']', 'H', 'h', 'a', 'i', 'e', 'u', 'n', 'g', 'c', 'h', 'x', 'k'
		};

		/// <summary>
		/// One Greek character maps to its Latin form: rough breathing adds h, eta and omega get
		/// macrons, and iota subscript is dropped. Keys must be unique, because the initializer
		/// calls Add and a duplicate throws when the class is first used.
		/// </summary>
		private static readonly Dictionary<char, string> greekTransLookup = new Dictionary<char, string>()
		{
			{'Α', "A"},
			{'Ἀ', "A"},
			{'Ἄ', "A"},
			{'Ἆ', "A"},
			{'Ἁ', "Ha"},
			{'Ἃ', "Ha"},
			{'Ἅ', "Ha"},
			{'α', "a"},
			{'ά', "a"},
			{'ὰ', "a"},
			{'ἀ', "a"},
			{'ἂ', "a"},
			{'ἄ', "a"},
			{'ᾳ', "a"},
			{'ᾴ', "a"},
			{'ᾶ', "a"},
			{'ᾷ', "a"},
			{'ἆ', "a"},
			{'ἁ', "ha"},
			{'ἃ', "ha"},
			{'ἅ', "ha"},
			{'ᾅ', "ha"},
			{'Β', "B"},
			{'β', "b"},
			{'Γ', "G"},
			{'γ', "g"},
			{'Δ', "D"},
			{'δ', "d"},
			{'Ε', "E"},
			{'Ἑ', "He"},
			{'Ἓ', "He"},
			{'Ἕ', "He"},
			{'ε', "e"},
			{'ἑ', "he"},
			{'ἕ', "he"},
			{'ἓ', "he"},
			{'Ἐ', "E"},
			{'Ἔ', "E"},
			{'ἐ', "e"},
			{'ὲ', "e"},
			{'έ', "e"},
			{'ἔ', "e"},
			{'Ζ', "Z"},
			{'ζ', "z"},
			{'Η', "Ē"},
			{'Ἤ', "Ē"},
			{'Ἠ', "Ē"},
			{'Ἢ', "Ē"},
			{'Ἦ', "Ē"},
			{'Ἥ', "Hē"},
			{'Ἡ', "Hē"},
			{'η', "ē"},
			{'ή', "ē"},
			{'ὴ', "ē"},
			{'ἢ', "ē"},
			{'ἤ', "ē"},
			{'ἠ', "ē"},
			{'ᾐ', "ē"},
			{'ᾔ', "ē"},
			{'ῆ', "ē"},
			{'ἦ', "ē"},
			{'ᾖ', "ē"},
			{'ῇ', "ē"},
			{'ῃ', "ē"},
			{'ῄ', "ē"},
			{'ἡ', "hē"},
			{'ἣ', "hē"},
			{'ἧ', "hē"},
			{'ᾗ', "hē"},
			{'ἥ', "hē"},
			{'Θ', "Th"},
			{'θ', "th"},
			{'Ι', "I"},
			{'Ἰ', "I"},
			{'Ἴ', "I"},
			{'Ἵ', "Hi"},
			{'ι', "i"},
			{'ί', "i"},
			{'ὶ', "i"},
			{'ἰ', "i"},
			{'ϊ', "i"},
			{'ῒ', "i"},
			{'ἴ', "i"},
			{'ΐ', "i"},
			{'ῖ', "i"},
			{'ἶ', "i"},
			{'ἳ', "hi"},
			{'ἵ', "hi"},
			{'ἷ', "hi"},
			{'Ἱ', "Hi"},
			{'ἱ', "hi"},
			{'Κ', "K"},
			{'κ', "k"},
			{'Λ', "L"},
			{'λ', "l"},
			{'Μ', "M"},
			{'μ', "m"},
			{'Ν', "N"},
			{'ν', "n"},
			{'Ξ', "X"},
			{'ξ', "x"},
			{'Ο', "O"},
			{'Ὀ', "O"},
			{'Ὄ', "O"},
			{'Ὁ', "Ho"},
			{'Ὃ', "Ho"},
			{'Ὅ', "Ho"},
			{'ο', "o"},
			{'o', "o"},
			{'ό', "o"},
			{'ὸ', "o"},
			{'ὀ', "o"},
			{'ὄ', "o"},
			{'ὁ', "ho"},
			{'ὅ', "ho"},
			{'ὃ', "ho"},
			{'Π', "P"},
			{'π', "p"},
			{'Ρ', "R"},
			{'Ῥ', "R"},
			{'ρ', "r"},
			{'ῥ', "r"},
			{'Σ', "S"},
			{'σ', "s"},
			{'ς', "s"},
			{'Τ', "T"},
			{'τ', "t"},
			{'Υ', "U"},
			{'Ὕ', "U"},
			{'Ὑ', "Hu"},
			{'υ', "u"},
			{'ύ', "u"},
			{'ὐ', "u"},
			{'ὔ', "u"},
			{'ὒ', "u"},
			{'ΰ', "u"},
			{'ῦ', "u"},
			{'ὖ', "u"},
			{'ϋ', "u"},
			{'ὺ', "u"},
			{'ὑ', "hu"},
			{'ὓ', "hu"},
			{'ὕ', "hu"},
			{'ὗ', "hu"},
			{'Φ', "Ph"},
			{'φ', "ph"},
			{'Χ', "Ch"},
			{'χ', "ch"},
			{'Ψ', "Ps"},
			{'ψ', "ps"},
			{'Ω', "Ō"},
			{'Ὦ', "Ō"},
			{'Ὥ', "Hō"},
			{'Ὧ', "Hō"},
			{'Ὡ', "Hō"},
			{'ω', "ō"},
			{'ώ', "ō"},
			{'ὤ', "ō"},
			{'ῳ', "ō"},
			{'ῴ', "ō"},
			{'ὼ', "ō"},
			{'ὠ', "ō"},
			{'ὢ', "ō"},
			{'ᾠ', "ō"},
			{'ῶ', "ō"},
			{'ὦ', "ō"},
			{'ῷ', "ō"},
			{'ᾧ', "hō"},
			{'ὧ', "hō"},
			{'ὥ', "hō"},
			{'ὡ', "hō"},
			{',', " "},
			{'᾽', "'"}
		};

		/// <summary>
		/// Null becomes empty. Example: "ἄγγελος" first gets γγ replaced by ng; then ἄ→a, ε→e, λ→l,
		/// ο→o and ς→s, with n and g copied through, giving "angelos".
		/// </summary>
		public static string GreekTrans(string tString)
		{
			tString = (tString ?? "").Replace("<b>", "");
			tString = tString.Replace("</b>", "");
			tString = tString.Replace("<i>", "");
			tString = tString.Replace("</i>", "");

			// 1. Fix precomposed vs. decomposed
			tString = tString.Normalize(System.Text.NormalizationForm.FormC);

			// 2. Rough breathing on diphthongs and nasal gamma
			tString = RegexReplace(tString, "(α)(ἱ|ἷ|ἳ)", "hai");
			// As in the alpha rule above, the rough-breathing iota puts h before the whole
			// diphthong: "εἱ" becomes "hei".
			tString = RegexReplace(tString, "(ε)(ἱ|ἷ|ἳ)", "hei");
			tString = RegexReplace(tString, "(ο)(ἱ|ἷ|ἳ)", "hoi");

			// Fixed pairs do the same for upsilon-iota, omicron-upsilon and the capitalized forms.
			tString = tString.Replace("υἱ", "hui");
			tString = tString.Replace("οὓ", "hou");
			tString = tString.Replace("Εὕ", "Heu");
			tString = tString.Replace("Υἱ", "Hui");

			// These run before the per-character map, which would otherwise turn each γ into g.
			tString = tString.Replace("γγ", "ng"); // This rule must be first!
			tString = tString.Replace("γχ", "nch"); // This rule must be first!
			tString = tString.Replace("γξ", "nx"); // This rule must be first!
			tString = tString.Replace("γκ", "nk"); // This rule must be first!
			// A gamma at word end, before a hyphen-and-digits suffix, or before a space becomes n.
			tString = RegexReplace(tString, "γ$|γ(?=-\\d+$)|γ(?= +)", "n");

			// Hyphens between non-digits become spaces:
			tString = RegexReplace(tString, "(\\D)-(\\D)", "$1 $2");

			// 3. Map the remaining characters one at a time
			StringBuilder sb = new StringBuilder();
			// Empty input gives an empty result.
			if (!string.IsNullOrEmpty(tString))
			{
				for (int i = 0; i <= tString.Length - 1; i++)
				{
					char ch = tString[i];

					string lookupValue;
					// Characters missing from the map are still copied unchanged. Only those
					// outside greekCopyChars are logged through Trace, and the conversion carries
					// on.
					if (greekTransLookup.TryGetValue(ch, out lookupValue))
						sb.Append(lookupValue);
					else
					{
						if (!greekCopyChars.Contains(ch))
						{
						  Trace.WriteLine($"{tString}: [{ch}] is not in the Greek-Latin mapping");
						}
						sb.Append(ch);
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Keeps every character except cantillation marks U+0591 to U+05AF and meteg U+05BD, and
		/// skips a combining grapheme joiner right after a meteg. The input must not be null, since
		/// its Length is read at once.
		/// </summary>
		public static string RemoveHebrewAccents(string tString)
		{
			var tResult = "";

			// Removes decomposed combining marks for accents, but not actual vowels.
			for (int i = 0; i <= tString.Length - 1; i++)
			{
				var ch = tString[i];
				if (ch == '\u05BD') // meteg
				{
					if (i < tString.Length - 1 && tString[i + 1] == '\u034F') // combining grapheme joiner
						i++;
				}
				else if (ch < '\u0591' || ch > '\u05AF')
					tResult += ch;
			}

			return tResult;
		}

		/// <summary>
		/// Shared by all calls and threads and keyed by pattern text. The lock guards only the
		/// dictionary, because Regex.Replace is safe to call concurrently on one instance. Nothing
		/// here ever clears it, so it holds one entry per distinct pattern.
		/// </summary>
		private static Dictionary<string, Regex> compiledRegexes = new Dictionary<string, Regex>();

		private static string RegexReplace(string text, string pattern, string replacement)
		{
			// since the same patterns repeatedly are used throughout the verses being processed, we can significantly save time by lookup up existing regex instances and using the compiled version.
			Regex regex;
			lock (compiledRegexes)
			{
				if (!compiledRegexes.TryGetValue(pattern, out regex))
				{
					// RegexOptions.Compiled makes the first use of each pattern slower in return
					// for faster repeated matching.
					compiledRegexes[pattern] = regex = new Regex(pattern, RegexOptions.Compiled);
				}
			}
			return regex.Replace(text, replacement);
		}
	}
}
