using Paratext.Data;
using Paratext.Data.Terms;
using SIL.Scripture;

namespace PTLite.AgendaContext
{
	/// <summary>The verses of PTLite's projects in which biblical terms are looked for: their USFM as the project has it.</summary>
	public class PTLiteBiblicalTermsTextProvider : IBiblicalTermsTextProvider
	{
		/// <summary>
		/// The verse is returned as the project stores it, markers included; nothing is filtered
		/// here.
		/// </summary>
		public string GetVerseText(ScrText scrText, VerseRef vref) => scrText.GetVerseText(vref);
	}
}
