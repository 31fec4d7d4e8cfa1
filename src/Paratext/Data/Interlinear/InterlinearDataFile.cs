using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using SIL.Scripture;

namespace Paratext.Data.Interlinear
{
	/// <summary>
	/// A book's interlinear data in one gloss language, kept in Interlinear_{language}_{book}.xml in the project's folder:
	/// for each verse its clusters (a word's place in the verse's text and its lexemes with their glosses) and, once the verse
	/// is approved, the hash of the text it was approved with.
	/// </summary>
	public class InterlinearDataFile
	{
		readonly ScrText _scrText;
		readonly string _fileName;
		readonly Dictionary<string, VerseData> _verses = new Dictionary<string, VerseData>();

		InterlinearDataFile(ScrText scrText, string fileName)
		{
			_scrText = scrText;
			_fileName = fileName;
			// No file means no verses; Save creates the file.
			if (!scrText.FileManager.Exists(fileName))
				return;
			// A malformed file makes Parse throw, and a missing Index or Length makes its int cast
			// throw. A missing Excluded reads as false.
			foreach (XElement verse in XDocument.Parse(scrText.FileManager.ReadAllText(fileName)).Root.Elements("Verse"))
			{
				// A later Verse with the same Ref replaces an earlier one.
				_verses[(string)verse.Attribute("Ref")] = new VerseData
				{
					Hash = (string)verse.Attribute("Hash"),
					Clusters = verse.Elements("Cluster").Select(c => new ClusterData
					{
						Index = (int)c.Attribute("Index"),
						Length = (int)c.Attribute("Length"),
						Excluded = (bool?)c.Attribute("Excluded") ?? false,
						Lexemes = c.Elements("Lexeme").Select(l => new LexemeGloss { Id = (string)l.Attribute("Id"), Gloss = (string)l.Attribute("Gloss") }).ToList(),
					}).ToList(),
				};
			}
		}

		public static InterlinearDataFile Get(ScrText scrText, string glossLanguage, string bookId) =>
			new InterlinearDataFile(scrText, $"Interlinear_{glossLanguage}_{bookId}.xml");

		/// <summary>
		/// The stored reference strings are parsed again, in the project's versification, on every
		/// call.
		/// </summary>
		public Dictionary<VerseRef, VerseData> GetAllVerseData() =>
			_verses.ToDictionary(v => new VerseRef(v.Key, _scrText.Settings.Versification), v => v.Value);

		/// <summary>A verse's data, or null when it has none.</summary>
		public VerseData GetVerseData(VerseRef vref) => _verses.TryGetValue(vref.ToString(), out VerseData data) ? data : null;

		public void PutVerseData(VerseRef vref, VerseData data)
		{
			// The given object is stored as it is, replacing any data the verse had. It is written
			// only by Save.
			_verses[vref.ToString()] = data;
		}

		public void Save()
		{
			// Hash and Gloss are left out when null, so they read back as null. Excluded is always
			// written. Verses go in dictionary order.
			_scrText.FileManager.WriteAllText(_fileName, new XElement("InterlinearData", _verses.Select(v => new XElement("Verse",
				new XAttribute("Ref", v.Key), v.Value.Hash == null ? null : new XAttribute("Hash", v.Value.Hash),
				v.Value.Clusters.Select(c => new XElement("Cluster", new XAttribute("Index", c.Index), new XAttribute("Length", c.Length),
					new XAttribute("Excluded", c.Excluded), c.Lexemes.Select(l => new XElement("Lexeme", new XAttribute("Id", l.Id),
						l.Gloss == null ? null : new XAttribute("Gloss", l.Gloss)))))))).ToString());
		}

		/// <summary>The hash of a verse's text (its USFM, without the space that ends it), which changes when the text changes.</summary>
		public static string ComputeHash(string verseText)
		{
			// Trailing whitespace is trimmed, so "text " and "text" hash alike. SHA-1's 20 bytes
			// give 40 uppercase hex characters.
			using (SHA1 sha = SHA1.Create())
				return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(verseText.TrimEnd())));
		}
	}

	/// <summary>A verse's interlinear data: its clusters, and the hash of its text when it is approved (else null).</summary>
	public class VerseData
	{
		public string Hash { get; set; }

		public List<ClusterData> Clusters { get; set; } = new List<ClusterData>();
	}

	/// <summary>A word (or words) of a verse: where it stands in the verse's text, and its lexemes with their glosses.</summary>
	public class ClusterData
	{
		public int Index { get; set; }

		public int Length { get; set; }

		public bool Excluded { get; set; }

		public List<LexemeGloss> Lexemes { get; set; } = new List<LexemeGloss>();
	}

	/// <summary>A lexeme of a cluster (by its id, "Type:Form") and the gloss it has there.</summary>
	public class LexemeGloss
	{
		public string Id { get; set; }

		public string Gloss { get; set; }
	}
}
