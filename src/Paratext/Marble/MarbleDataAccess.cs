using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Paratext.Data;
using SIL.Scripture;

namespace Paratext.Marble
{
	/// <summary>
	/// Access to the data of enhanced (Marble) resources. These resources may be absent; their data is read from
	/// the installed resources when a job asks for it, so there is nothing to load at start. Besides the enhanced
	/// resources themselves there are the lexicons with their semantic domains (SDBG for the New Testament, SDBH for the
	/// Old), the source texts whose words the enhanced resources link to (GNT, BHS) and the image collections.
	/// </summary>
	public class MarbleDataAccess
	{
		/// <summary>
		/// EnhancedResources leaves out these names. A new lexicon, source text or image collection
		/// must be listed here, or it shows as an enhanced resource.
		/// </summary>
		static readonly string[] DataResourceNames = { "SDBG", "SDBH", "GNT", "BHS", "IMG_LD", "IMG_SD", "IMG_HD" };

		public static MarbleDataAccess Default { get; } = new MarbleDataAccess();

		public bool IsInitialized { get; private set; }

		public void Initialize()
		{
			// Nothing is loaded; the flag only records that this was called.
			IsInitialized = true;
		}

		/// <summary>The name of a Marble resource's file in the resources folder.</summary>
		public static string GetResourceFileName(string name) => name + ResourceScrText.FileExtension;

		/// <summary>A Marble resource that enhanced resources read (GNT, BHS...), or null when it isn't installed.</summary>
		public MarbleScrText GetResearchProject(string name) => ScrTextCollection.Find(name) as MarbleScrText;

		/// <summary>The lexicon of a book's testament: SDBH for the Old, SDBG for the New; null when it isn't installed.</summary>
		public MarbleScrText GetLexicon(int bookNum) => GetResearchProject(Canon.IsBookOT(bookNum) ? "SDBH" : "SDBG");

		/// <summary>The enhanced resources: the Marble resources other than the lexicons, source texts and images.</summary>
		public IEnumerable<MarbleScrText> EnhancedResources => ScrTextCollection.ScrTexts(IncludeProjects.AllAccessible)
			.OfType<MarbleScrText>().Where(scrText => !DataResourceNames.Contains(scrText.Name)).ToList();

		/// <summary>Reads a lexicon's XML (SDBG.XML, SDBH.XML).</summary>
		public static class LemmaDictionaryXmlParallelDeserializer
		{
			/// <summary>
			/// A new XmlSerializer is built on each call.
			/// </summary>
			public static Lexicon_Main FromTextReader(TextReader reader) => (Lexicon_Main)new XmlSerializer(typeof(Lexicon_Main)).Deserialize(reader);
		}
	}
}
