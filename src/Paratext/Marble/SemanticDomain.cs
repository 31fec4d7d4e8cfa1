/*
 * Declares two enums and a semantic-domain interface whose nodes form a tree, linked upward by
 * Parent and downward by GetSubDomains.
 */
using System.Collections.Generic;

namespace Paratext.Marble
{
	public enum MarbleLinkType
	{
		Strong,
		Thematic,
		Lexical,
		Textual,
		Image,
		Map
	}

	public interface SemanticDomain
	{
		SemanticDomain Parent { get; }

		bool HasSubDomains { get; }

		bool HasEntries { get; }

		string Prefix { get; }

		string DomainId { get; }

		bool InDomain(string domain);

		/// <summary>
		/// The name depends on the language identifier passed in.
		/// </summary>
		string GetDisplayName(string languageId);

		IEnumerable<SemanticDomain> GetSubDomains();
	}

	public enum MarbleTokenType
	{
		Book,
		Chapter,
		Verse,
		ParagraphStart,
		ParagraphEnd,
		CharacterStart,
		CharacterEnd,
		PlainText,
		TextLink,
		Note,
		Reference
	}
}
