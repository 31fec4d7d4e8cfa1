/*
 * Defines the JSON shapes for a biblical terms list. These cover paged, sorted term requests and
 * terms with renderings and handled/total counts. They also cover occurrence lookups by book,
 * chapter and verse, and updates to a term's renderings or to one occurrence.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace PTLite.jsonInterops.biblicalTerms {
	[Preserve (AllMembers = true)]
	public class Verse {
		public string verseText;
		public string verseRef;
	}

	[Preserve (AllMembers = true)]
	public class Count {
		public int handled;
		public int total;
	}

	[Preserve (AllMembers = true)]
	public class Term {
		/// <summary>
		/// Starts empty, so a term without renderings serializes as an empty array.
		/// </summary>
		public List<string> renderings = new List<string>();
		public string id;
		public string term;
		public string category;
		public string gloss;
		public Count count;
		public string found;
		public bool rtlTerm;
		public bool guess;
	}

	[Preserve (AllMembers = true)]
	public class TermRendering {
		public string verseRef;
		public string text;
		public string status;
	}

	[Preserve (AllMembers = true)]
	public class TermRenderings {
		public List<TermRendering> renderings = new List<TermRendering>();
	}

	[Preserve (AllMembers = true)]
	public class BiblicalTermsDataSortRequest {
		public string id;
		public bool desc;
	}

	[Preserve (AllMembers = true)]
	public class BiblicalTermsDataRequest {
		/// <summary>
		/// Starts empty, and each entry pairs an id with a desc flag; page and pageSize are plain
		/// ints with no range enforced here.
		/// </summary>
		public List<BiblicalTermsDataSortRequest> sorted = new List<BiblicalTermsDataSortRequest>();
		public string scrTextName;
		public int page;
		public int pageSize;
		public string filter;
		public bool transliterateTerm;
		public string book;
		public string chapter;
		public string verse;
	}

	[Preserve (AllMembers = true)]
	public class TermOccurrence {
		public string scrTextName;
		public string termId;
		public string filter;
		public string book;
		public string chapter;
		public string verse;
	}

	[Preserve (AllMembers = true)]
	public class UpdateTerm {
		public string scrTextName;
		public string termId;
		public string description;
		public bool guess;
		public List<string> renderings = new List<string>();
	}

	[Preserve (AllMembers = true)]
	public class UpdateTermOccurrence {
		public string scrTextName;
		public string termId;
		public string verseRef;
		/// <summary>
		/// A single bool for one verse reference of one term.
		/// </summary>
		public bool deny;
	}
}
