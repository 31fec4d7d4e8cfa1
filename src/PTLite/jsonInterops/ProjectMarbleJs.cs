/*
 * Defines the JSON shapes for autocorrect requests and lexicon data: tokens, lexical entries,
 * semantic domains, selected senses and verse references. The lexical data nests deeply: an entry
 * holds base forms, each base form holds lexical meanings, and each meaning holds senses, links
 * and contextual meanings. All members are public fields, so with Json.NET defaults the JSON keys
 * match the field names exactly as spelled.
 */
using System.Collections.Generic;
using PTLite.jsInterops;
using Xamarin.Forms.Internals;


namespace PTLite.jsonInterops
{
    [Preserve(AllMembers = true)]
    public class AutoCorrectText
    {
        public string context;
        public string project;
    }
    [Preserve(AllMembers = true)]
    public class AutoCorrectJSON
    {
        public string project;
        public IEnumerable<string> entries;
    }
    [Preserve(AllMembers = true)]
    public class MarbleTokenJS
    {
        /// <summary>
        /// Every token field is a string, so the link fields here are single strings, while
        /// MarbleLexicalMeaning uses arrays.
        /// </summary>
        public string id;
        public string type;
        public string value;

        public string phraseText;
        public string verseReference;
        public string sourceText;

        /// <summary>
        /// partsOfSpeach is the JSON key as written, so renaming the field changes the key the page
        /// must send.
        /// </summary>
        public string partsOfSpeach;
        public string targetLinks;
        public string strongNumber;

        public string thematicLinks;
        public string lexicalLinks;
        public string textualLinks;
        public string imageLinks;
        public string mapLinks;
    }
    [Preserve(AllMembers = true)]
    public class MarbleLexiconNote
    {
        public int caller;
        public string languageCode;
        public string[] references;
        public string content;
    }
    [Preserve(AllMembers = true)]
    public class MarbleLexionLocaliztion
    {
        public string languageCode;
        public string dateTime;
    }
    [Preserve(AllMembers = true)]
    public class MarbleLexiconMeaningOfName
    {
        public string languageCode;
        public string meaning;
    }
    [Preserve(AllMembers = true)]
    public class MarbleSense
    {
        public string languageCode;
        public string definitionLong;
        public string definitionShort;
        public string[] glosses;
        public string comments;
    }
    [Preserve(AllMembers = true)]
    public class MarbleLink
    {
        public string targetString;
        public string targetResource;
    }

    /// <summary>
    /// Each con field is a single string, unlike the matching lex fields of MarbleLexicalMeaning,
    /// which are arrays.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class MarbleLexiconContextualMeaning
    {
        public string id;
        public string conDomains;
        public string conForms;
        public string conValencies;
        public string conSynonyms;
        public string conAntonyms;
        public string conCrossReferences;
        public string conSenses;
        public string conLinks;
        public string conImages;
        public string conReferences;
    }
    /// <summary>
    /// Holds its senses and links as arrays of typed objects, and conMeanings for contextual
    /// meanings; isBiblicalTerm is typed as a string rather than a bool.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class MarbleLexicalMeaning
    {
        public string id;
        public string isBiblicalTerm;
        public string lexEntryCode;
        public string[] lexDomains;
        public string[] lexSubDomains;
        public string[] lexForms;
        public string[] lexValencies;
        public string[] lexCollocations;
        public string[] lexSynonyms;
        public string[] lexAntonyms;
        public string[] lexCrossReferences;
        public MarbleSense[] lexSenses;
        public MarbleLink[] lexLinks;
        public string[] lexImages;
        public string[] lexCoordinates;
        public string[] lexReferences;

        public string[] lexCoreDomains;

        public MarbleLexiconContextualMeaning[] conMeanings;

    }
    /// <summary>
    /// partsOfSpeech here is spelled differently from MarbleTokenJS.partsOfSpeach, so the two JSON
    /// keys differ.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class MarbleLexiconBaseForm
    {
        public string id;
        public string[] partsOfSpeech;
        public string[] etymologies;
        public string[] relatedLemmas;
        public string[] relatedNames;
        public MarbleLexiconMeaningOfName[] meaningsOfName;
        public string[] crossReference;
        public MarbleLexicalMeaning[] lexMeanings;
    }
    /// <summary>
    /// Top of the lexicon tree, where baseForms leads to lexical meanings and then senses. Notes,
    /// localizations and dates are kept per entry.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class MarbleLexicalEntryJS
    {
        public string id;
        public string lemma;
        public string version;

        public string[] strongCodes;
        public string[] authors;
        public string[] alternativeLemma;

        public MarbleLexiconNote[] notes;
        public MarbleLexionLocaliztion[] localizations;
        public string[] dates;

        public MarbleLexiconBaseForm[] baseForms;

    }
    [Preserve(AllMembers = true)]
    public class MarbleSourceWord {
        public string word;
        public string pos;
    }
    [Preserve(AllMembers = true)]
    public class MarbleWordRef {
        public string project;
        public string wordRef;
    }
    [Preserve(AllMembers = true)]
    public class MarbleBookDomain {
        public string book;
        public string domainId;
        public string languageCode;
    }

    [Preserve(AllMembers = true)]
    public class MarbleSemanticDomainLocalizations {
        public string comment;
        public string description;
        public string label;
        public string languageCode;
        public string opposite;
    }

    [Preserve(AllMembers = true)]
    public class MarbleSemanticLexicalDomainJS {
        public string code;
        public string domainId;
        public string domainRange;
        public string domainRangeCode;
        public string level;
        public MarbleSemanticDomainLocalizations[] semanticDomainLocalizations;
        /// <summary>
        /// parent refers to the same type, so a domain can carry its ancestor chain inline, while
        /// subDomains only lists strings.
        /// </summary>
        public MarbleSemanticLexicalDomainJS parent;
        public string[] subDomains;
    }
    [Preserve(AllMembers = true)]
    public class MarbleSelectedSenseJS {
        public string lemma;
        public MarbleLexicalEntryJS entry;
        /// <summary>
        /// Two int indexes stored with the entry they refer to; nothing here fixes whether they
        /// count from zero or one.
        /// </summary>
        public int homographIndex;
        public int senseIndex;
    }

    [Preserve(AllMembers = true)]
    public class VerseRefJS {
        public string project;
        public string book;
        public string chapter;
        public string verse;
    }
}
