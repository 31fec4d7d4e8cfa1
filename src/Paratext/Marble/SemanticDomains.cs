using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Paratext.Marble
{
	/// <summary>
	/// The semantic domains of a lexicon (its DOMAINS file): a list of domains in which each domain's parent is the nearest
	/// domain before it of a lower Level. Entries name a domain by its Code.
	/// </summary>
	public class SemanticDomains
	{
		readonly List<SemanticLexicalDomain> _domains;

		/// <param name="strongsInUse">The domains the lexicon's entries name: those domains have entries.</param>
		/// <param name="subDomainOfMap">The range of entry codes of each (sub)domain.</param>
		public SemanticDomains(string domainsXml, HashSet<string> strongsInUse, Dictionary<string, EntryCodeRange> subDomainOfMap)
		{
			using (var reader = new StringReader(domainsXml))
				_domains = ((SemanticLexicalDomains)new XmlSerializer(typeof(SemanticLexicalDomains)).Deserialize(reader)).SemanticDomains ??
					new List<SemanticLexicalDomain>();
			// Holds the chain of ancestors of the current domain. Popping every domain whose level
			// is not lower leaves the nearest earlier domain of lower level on top. For levels 1,
			// 2, 3, 2, the fourth domain's parent is the first.
			var ancestors = new Stack<SemanticLexicalDomain>();
			foreach (SemanticLexicalDomain domain in _domains)
			{
				// A null Code is treated as "" for the lookup label and the range lookup.
				domain.LookupLabel = SemanticLexicalDomain.GetLookupLabel(domain.Code ?? "");
				domain.DomainRangeCode = subDomainOfMap.TryGetValue(domain.Code ?? "", out EntryCodeRange range) ? range : null;
				while (ancestors.Count > 0 && Level(ancestors.Peek()) >= Level(domain))
					ancestors.Pop();
				SemanticLexicalDomain parent = ancestors.Count > 0 ? ancestors.Peek() : null;
				domain.SetValues(parent, strongsInUse.Contains(domain.LookupLabel));
				parent?.AddChildDomain(domain);
				ancestors.Push(domain);
			}
		}

		/// <summary>
		/// A missing or non-numeric Level counts as 1.
		/// </summary>
		static int Level(SemanticLexicalDomain domain) => int.TryParse(domain.Level, out int level) ? level : 1;

		/// <summary>The domain of this id (its Code), or null.</summary>
		public SemanticDomain GetDomain(string domainId) => _domains.FirstOrDefault(domain => domain.DomainId == domainId);
	}

	/// <summary>The first and last of the entry codes ("33.12") of a domain's entries.</summary>
	public class EntryCodeRange
	{
		string _first;
		string _last;

		public EntryCodeRange(string entryCode)
		{
			_first = _last = entryCode;
		}

		public void UpdateRange(string entryCode)
		{
			if (Compare(entryCode, _first) < 0)
				_first = entryCode;
			if (Compare(entryCode, _last) > 0)
				_last = entryCode;
		}

		/// <summary>Compares codes by their numbers: 9.2 comes before 10.1.</summary>
		static int Compare(string code1, string code2)
		{
			// Parts that are not numbers count as 0.
			int[] numbers1 = code1.Split('.').Select(part => int.TryParse(part, out int number) ? number : 0).ToArray();
			int[] numbers2 = code2.Split('.').Select(part => int.TryParse(part, out int number) ? number : 0).ToArray();
			for (int i = 0; i < Math.Min(numbers1.Length, numbers2.Length); i++)
			{
				if (numbers1[i] != numbers2[i])
					return numbers1[i].CompareTo(numbers2[i]);
			}
			// When the shared parts are equal, the shorter code comes first, so "33" sorts before
			// "33.1".
			return numbers1.Length.CompareTo(numbers2.Length);
		}

		/// <summary>
		/// Gives "33.12" for one code, or "33.12-33.20" for a range.
		/// </summary>
		public override string ToString() => _first == _last ? _first : _first + "-" + _last;
	}
}
