using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Paratext.Data.Languages;
using Paratext.Data.ProjectFileAccess;
using SIL.Scripture;

namespace Paratext.Data.ProjectSettingsAccess
{
	/// <summary>
	/// A project's settings: the elements of the Settings.xml file in its folder, each one a named setting.
	/// </summary>
	public class ProjectSettings
	{
		const string RootElement = "ScriptureText";
		/// <summary>A project's own versification, read on top of its standard one.</summary>
		public const string CustomVersificationFileName = "custom.vrs";
		readonly ProjectFileManager _fileManager;
		readonly XDocument _settings;
		ScrVers _versification;
		BookSet _booksPresent;

		public ProjectSettings(ProjectFileManager fileManager)
		{
			_fileManager = fileManager;
			// A project without Settings.xml starts with an empty ScriptureText root, so Root is
			// never null here; Save then creates the file.
			_settings = fileManager.Exists(ProjectFileManager.SettingsFileName)
				? XDocument.Parse(fileManager.ReadAllText(ProjectFileManager.SettingsFileName))
				: new XDocument(new XElement(RootElement));
		}

		/// <summary>
		/// Null when the element is missing; an element that is there but empty gives "".
		/// </summary>
		public string GetSetting(string name) => _settings.Root.Element(name)?.Value;

		/// <summary>
		/// The Setting member's name is the element's name.
		/// </summary>
		public string GetSetting(Setting setting) => GetSetting(setting.ToString());

		/// <summary>A setting, or <paramref name="defaultValue"/> when the project has none.</summary>
		public string GetSetting(string name, string defaultValue) => GetSetting(name) ?? defaultValue;

		/// <summary>
		/// Changes are held in memory only until Save writes them.
		/// </summary>
		public void SetSetting(string name, string value)
		{
			XElement element = _settings.Root.Element(name);
			if (element == null)
				_settings.Root.Add(element = new XElement(name));
			// Null is stored as an empty element, so GetSetting then returns "", not null.
			element.Value = value ?? "";
		}

		/// <summary>Writes the settings back to Settings.xml.</summary>
		public void Save()
		{
			_fileManager.WriteAllText(ProjectFileManager.SettingsFileName, _settings.ToString());
		}

		public string Name => GetSetting("Name");

		public string FullName
		{
			get => GetSetting("FullName");
			set => SetSetting("FullName", value);
		}

		public string Copyright
		{
			get => GetSetting("Copyright");
			set => SetSetting("Copyright", value);
		}

		/// <summary>The project's id; a project without one gets a new id when it is first read.</summary>
		public HexId Guid
		{
			get
			{
				// The new id is kept for this object's later reads but reaches Settings.xml only
				// through Save.
				if (string.IsNullOrEmpty(GetSetting("Guid")))
					SetSetting("Guid", HexId.CreateNew().Id);
				return new HexId(GetSetting("Guid"));
			}
		}

		/// <summary>Resources from the Digital Bible Library have their licence checked.</summary>
		public bool RequiresDBLCheck => GetSetting("ResourceProjectDBL") == "T";

		/// <summary>The name of the project's language.</summary>
		public string LanguageName => GetSetting("Language");

		/// <summary>The language's tag, from the LanguageIsoCode setting ("code:script:region:variant", empty parts left out).</summary>
		public LanguageId LanguageID =>
			new LanguageId(string.Join("-", (GetSetting("LanguageIsoCode") ?? "").Split(':').Where(part => part.Length > 0)));

		/// <summary>The project whose language the project's interlinear glosses are in (none when it isn't set up).</summary>
		public string InterlinearModelText => GetSetting("InterlinearModelText");

		/// <summary>The biblical terms list of the project (the BiblicalTermsListSetting setting), one of the shipped lists; BiblicalTerms.xml without one.</summary>
		public string BiblicalTermsListInfo => GetSetting("BiblicalTermsListSetting", "BiblicalTerms.xml");

		/// <summary>The font the project's text is shown in (the DefaultFont setting; Arial without one).</summary>
		public string DefaultFont => string.IsNullOrEmpty(GetSetting("DefaultFont")) ? "Arial" : GetSetting("DefaultFont");

		/// <summary>The size in points of the project's font (the DefaultFontSize setting; 12 without one).</summary>
		public int DefaultFontSize => int.TryParse(GetSetting("DefaultFontSize"), out int size) && size > 0 ? size : 12;

		/// <summary>True when the Vertical setting is "T": the text is written top to bottom.</summary>
		public bool Vertical => GetSetting("Vertical") == "T";

		/// <summary>
		/// TranslationInfo is parsed again on every read.
		/// </summary>
		public bool IsStudyBible => TranslationInfo.Type == ProjectType.StudyBible;

		public bool IsStudyBibleAdditions => TranslationInfo.Type == ProjectType.StudyBibleAdditions;

		/// <summary>The Bible modules that books of the project are associated with (PTLite has none).</summary>
		public BibleModuleAssociations BibleModuleAssociations { get; } = new BibleModuleAssociations();

		/// <summary>True when the ReferenceSettingsHaveBeenReviewed setting is "T": the settings of Scripture references are set up.</summary>
		public bool ReferenceSettingsHaveBeenReviewed => GetSetting("ReferenceSettingsHaveBeenReviewed") == "T";

		/// <summary>False when the Editable setting is "F".</summary>
		public bool Editable => GetSetting("Editable") != "F";

		/// <summary>What kind of project this is: the first part of the TranslationInfo setting ("Type:BaseName:BaseGuid").</summary>
		public TranslationInformation TranslationInfo
		{
			get
			{
				// Split always returns at least one part, so parts[0] exists. Example:
				// "BackTranslation:ABC" gives BackTranslation and base name "ABC"; "" fails to
				// parse and gives Standard.
				string[] parts = (GetSetting("TranslationInfo") ?? "").Split(':');
				return new TranslationInformation(Enum.TryParse(parts[0], out ProjectType type) ? type : ProjectType.Standard, parts.ElementAtOrDefault(1) ?? "");
			}
		}

		/// <summary>
		/// The standard versification whose ScrVersType number the Versification setting stores (English when there is none,
		/// or when its file isn't there), with the project's custom.vrs on top when it has one.
		/// </summary>
		public ScrVers Versification => _versification ?? (_versification = LoadVersification());

		ScrVers LoadVersification()
		{
			var table = SIL.Scripture.Versification.Table.Implementation;
			// An unparsable value, or a number that no ScrVersType member has, gives English.
			var type = int.TryParse(GetSetting("Versification"), out int number) && Enum.IsDefined(typeof(ScrVersType), number)
				? (ScrVersType)number : ScrVersType.English;
			// Unknown is a defined member, so it has to be turned away here as well.
			if (type == ScrVersType.Unknown || !table.Exists(type.ToString()))
				type = ScrVersType.English;
			var versification = new ScrVers(type);
			if (!_fileManager.Exists(CustomVersificationFileName))
				return versification;
			// The custom versification is named after the standard one plus the project's Guid,
			// which keeps the names of different projects apart. Reading Guid can create an id
			// that has not been saved yet.
			return new ScrVers(table.Load(Path.Combine(_fileManager.Directory, CustomVersificationFileName), versification.VersInfo,
				versification.Name + "-" + Guid.Id));
		}

		/// <summary>The code page the project's book files are written in (the Encoding setting; 65001, UTF-8, without one).</summary>
		public ProjectEncoder Encoder => new ProjectEncoder(int.TryParse(GetSetting("Encoding"), out int codePage) ? codePage : 65001);

		/// <summary>
		/// The name of a book's file: the Naming element's PrePart, then its BookNameForm with "41" made the book's file number
		/// and "MAT" its id, then its PostPart. Without a Naming element: "41MAT" and the project's name with ".SFM".
		/// </summary>
		public string BookFileName(int bookNum)
		{
			XElement naming = _settings.Root.Element("Naming");
			// The explicit string conversion turns a missing attribute into null.
			string form = (string)naming?.Attribute("BookNameForm") ?? "41MAT";
			// With a Naming element that has no PostPart, postPart is null, and concatenation
			// treats it as "" (as it does a missing PrePart).
			string postPart = naming != null ? (string)naming.Attribute("PostPart") : Name + ".SFM";
			// Example: form "41MAT", PostPart "XYZ.SFM" and book 40 give "41MATXYZ.SFM"; book 1
			// gives "01GENXYZ.SFM".
			return (string)naming?.Attribute("PrePart") + form.Replace("41", BookFileNameDigits(bookNum)).Replace("MAT", Canon.BookNumberToId(bookNum)) +
				postPart;
		}

		/// <summary>A book's file name, or with <paramref name="fullPath"/> its path in the project's folder.</summary>
		public string BookFileName(int bookNum, bool fullPath) =>
			fullPath ? System.IO.Path.Combine(_fileManager.Directory, BookFileName(bookNum)) : BookFileName(bookNum);

		/// <summary>
		/// A book's two-character file number: 01-39 for the Old Testament, the book number + 1 from Matthew on (41-67 for the
		/// New Testament, 68 on for the books after it); from 100 on the tens are a letter (A0 is 100, B0 110).
		/// </summary>
		public static string BookFileNameDigits(int bookNum)
		{
			// Book 40 becomes 41, so the number 40 is never used. Example: book 99 gives 100,
			// "A0"; book 109 gives 110, "B0".
			int number = bookNum < 40 ? bookNum : bookNum + 1;
			return number < 100 ? number.ToString("00") : (char)('A' + number / 10 - 10) + (number % 10).ToString();
		}

		/// <summary>The books whose files are in the project's folder (looked for once, until ClearBooksPresent).</summary>
		public BookSet BooksPresentSet
		{
			// The first read checks every book from 1 to Canon.LastBook for a file; later reads
			// reuse that set.
			get => _booksPresent ?? (_booksPresent = new BookSet(Enumerable.Range(1, Canon.LastBook).Where(bookNum => _fileManager.Exists(BookFileName(bookNum)))));
			set => _booksPresent = value;
		}

		/// <summary>Forgets the books present, so that they are looked for again (after a book is added or removed).</summary>
		public void ClearBooksPresent()
		{
			// The next read of BooksPresentSet looks in the folder again.
			_booksPresent = null;
		}
	}

	/// <summary>The settings that the checks read, by the names of their elements.</summary>
	public enum Setting
	{
		/// <summary>
		/// The enum names are the element names that are read, so renaming a member changes the
		/// setting it reads.
		/// </summary>
		MatchedPairs,
		SentenceFinalPunctuation,
		QuotationMarks,
		ChapterVerseSeparator,
		RangeIndicator,
		SequenceIndicator,
		ReferenceSeparator,
	}

	/// <summary>Which books are made from Bible modules. Modules are made with Paratext's desktop tools; PTLite projects have none.</summary>
	public class BibleModuleAssociations
	{
		/// <summary>The module a book is made from, or null.</summary>
		public string GetAssociatedModule(int bookNum) => null;
	}

	/// <summary>What kind of project a project is.</summary>
	public class TranslationInformation
	{
		public TranslationInformation(ProjectType type, string baseProjectName = "")
		{
			Type = type;
			BaseProjectName = baseProjectName;
		}

		public ProjectType Type { get; }

		/// <summary>The short name of the project this one is made from (a back translation's, a consultant-notes project's...), or "".</summary>
		public string BaseProjectName { get; }

		/// <summary>The project this one is made from, when it is on the device.</summary>
		public ScrText BaseScrText => ScrTextCollection.Find(BaseProjectName);

		public bool BaseTranslationExists => BaseScrText != null;
	}

	/// <summary>How a project's book files are encoded: compares as its code page number.</summary>
	public class ProjectEncoder
	{
		public ProjectEncoder(int codePage)
		{
			CodePage = codePage;
		}

		public int CodePage { get; }

		/// <summary>
		/// Lets an encoder be passed wherever an int code page is taken.
		/// </summary>
		public static implicit operator int(ProjectEncoder encoder) => encoder.CodePage;

		/// <summary>A book file's bytes as text.</summary>
		public string Convert(byte[] data) => System.Text.Encoding.GetEncoding(CodePage).GetString(data);
	}
}
