using System.Collections.Generic;
using System.Xml.Serialization;

namespace Paratext.Marble
{
	/// <summary>A Marble lexicon (SDBG.XML, SDBH.XML): its entries, one a lemma.</summary>
	[XmlRoot("Lexicon")]
	public class Lexicon_Main : List<Lexicon_Entry>
	{
	}

	/// <summary>A lemma's entry: its homographs (base forms).</summary>
	[XmlType("Entry")]
	public class Lexicon_Entry
	{
		/// <summary>
		/// Ids are XML attributes; the other fields are child elements.
		/// </summary>
		[XmlAttribute]
		public string Id;
		public string Lemma;
		/// <summary>
		/// Read from a wrapper element holding Lemma items. The lists start empty, so a missing
		/// wrapper leaves an empty list, not null.
		/// </summary>
		[XmlArrayItem("Lemma")]
		public List<string> AlternateLemmas = new List<string>();
		[XmlArrayItem("BaseForm")]
		public List<Lexicon_BaseForm> BaseForms = new List<Lexicon_BaseForm>();
	}

	/// <summary>A homograph of a lemma: its parts of speech and meanings.</summary>
	public class Lexicon_BaseForm
	{
		[XmlAttribute]
		public string Id;
		[XmlArrayItem("PartOfSpeech")]
		public List<string> PartsOfSpeech = new List<string>();
		[XmlArrayItem("LEXMeaning")]
		public List<Lexicon_LexicalMeaning> LEXMeanings = new List<Lexicon_LexicalMeaning>();
	}

	/// <summary>A meaning of a homograph: its entry code, the semantic domains it belongs to and its senses in each language.</summary>
	public class Lexicon_LexicalMeaning
	{
		[XmlAttribute]
		public string Id;
		/// <summary>
		/// Read through RemoveNonDigitsAtEnd when SDBG subdomain ranges are built.
		/// </summary>
		public string LEXEntryCode;
		[XmlArrayItem("LEXDomain")]
		public List<string> LEXDomains = new List<string>();
		[XmlArrayItem("LEXSubDomain")]
		public List<string> LEXSubDomains = new List<string>();
		[XmlArrayItem("LEXSense")]
		public List<Lexicon_Sense> LEXSenses = new List<Lexicon_Sense>();
	}

	/// <summary>A meaning in one language: its definition and glosses.</summary>
	public class Lexicon_Sense
	{
		[XmlAttribute]
		public string LanguageCode;
		public string DefinitionShort;
		[XmlArrayItem("Gloss")]
		public List<string> Glosses = new List<string>();
	}
}
