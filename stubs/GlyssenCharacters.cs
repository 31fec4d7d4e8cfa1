// Stands in for the GlyssenCharacters library (the quotation data of SIL's Glyssen), written from its callers here.
namespace GlyssenCharacters
{
	/// <summary>What a quotation mark quotes at its level: the normal quote, an inner quote, or an inner quote's alternate marks.</summary>
	public enum QuoteType
	{
		Normal,
		Inner,
		InnerAlternate
	}
}
