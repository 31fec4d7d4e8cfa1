using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Paratext.Data;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Users;
using PtxUtils.Fonts;
using PTLite.jsonInterops;
using SIL.Scripture;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region project creation and settings
		/// <summary>
		/// Makes a project in the projects folder: its folder and Settings.xml (names, language, versification, kind of
		/// project and base project, UTF-8 book files named "41MATname.SFM"). Its books are written afterwards, book by book.
		/// A short name already in use, or one that isn't a plain folder name, is refused.
		/// </summary>
		public virtual void CreateNewProject(NewProjectSettings newProjectSettings)
		{
			string name = newProjectSettings.shortName;
			// A name with a path in it is refused: for "a/b", GetFileName gives "b".
			if (string.IsNullOrWhiteSpace(name) || Path.GetFileName(name) != name || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				throw new ArgumentException($"A project's short name must be a plain folder name: '{name}'");
			string folder = Path.Combine(ScrTextCollection.SettingsDirectory, name);
			// A leftover folder of that name, with no registered project, is refused too.
			if (ScrTextCollection.IsPresent(name) || Directory.Exists(folder))
				throw new ArgumentException($"A project named {name} already exists");
			var settings = new ProjectSettings(new ProjectFileManager(folder));
			settings.SetSetting("Name", name);
			// A given guid is read as a HexId; without one a new id is made.
			settings.SetSetting("Guid", string.IsNullOrEmpty(newProjectSettings.guid) ? HexId.CreateNew().Id : new HexId(newProjectSettings.guid).Id);
			// Code page 65001 is UTF-8.
			settings.SetSetting("Encoding", "65001");
			WriteSettings(settings, newProjectSettings);
			// The folder is made only after every setting is built, so a setting that throws
			// leaves no folder behind. It is also made before Save, which writes into it.
			Directory.CreateDirectory(folder);
			settings.Save();
			// The projects are read again so the new one can be found by name.
			ScrTextCollection.RefreshScrTexts();
		}

		/// <summary>
		/// The settings of a project (null for an unknown project). With a book, its USFM version is the one the book's \usfm
		/// line gives. Whether its licence is valid is the registry's answer (see <see cref="GetProjectLicense"/>).
		/// </summary>
		public virtual ScrTextSettings GetProjectSettings(string project, string book)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			if (scrText == null)
				return null;
			ProjectSettings settings = scrText.Settings;
			JSONProjectLicense license = GetProjectLicense(settings.Guid.Id);
			// 0 stands for no book, which leaves usfmVersion null.
			int bookNum = string.IsNullOrEmpty(book) ? 0 : Canon.BookIdToNumber(book);
			return new ScrTextSettings
			{
				fullName = settings.FullName,
				shortName = scrText.Name,
				guid = settings.Guid.Id,
				copyright = settings.Copyright,
				language = settings.LanguageName,
				languageId = settings.LanguageID.Id,
				languageIso6393Code = Iso6393Code(settings.LanguageID.Id),
				versification = settings.Versification.Type.ToString(),
				typeOfProject = settings.TranslationInfo.Type.ToString(),
				baseProject = settings.TranslationInfo.BaseProjectName,
				fontFamily = settings.DefaultFont,
				allFontFamilies = FontFamilies,
				fontSize = scrText.Language.FontSize,
				fontSizeRaw = settings.DefaultFontSize,
				fontFeatures = scrText.Language.FontFeatures,
				fallbackFontFamily = settings.GetSetting("FallbackDefaultFont", ""),
				fontFullPath = FontFileFinder.Default?.GetFilesForFont(settings.DefaultFont).FirstOrDefault(),
				rightToLeft = scrText.RightToLeft,
				usfmVersion = bookNum == 0 ? null : Regex.Match(scrText.GetText(bookNum), @"\\usfm\s+(\S+)").Groups[1].Value,
				encoding = settings.GetSetting("Encoding"),
				editable = settings.Editable,
				amAdministrator = scrText.Permissions.GetRole(null) == UserRoles.Administrator,
				isResourceProject = scrText.IsResourceProject,
				hasValidLicense = license != null && !license.isInvalid && !license.isExpired,
			};
		}

		/// <summary>
		/// Saves the settings the page may change of the project its short name names: names, language, versification, kind
		/// of project, fonts (a setting that isn't given stays as it was). The projects are read again with them.
		/// </summary>
		public virtual void SetProjectSettings(ScrTextSettings scrTextSettings)
		{
			ProjectSettings settings = ScrTextCollection.Get(scrTextSettings.shortName).Settings;
			WriteSettings(settings, scrTextSettings);
			SetIfGiven(settings, "DefaultFont", scrTextSettings.fontFamily);
			// A size of zero or less leaves the stored size as it was.
			SetIfGiven(settings, "DefaultFontSize", scrTextSettings.fontSize > 0 ? scrTextSettings.fontSize.ToString() : null);
			SetIfGiven(settings, "FallbackDefaultFont", scrTextSettings.fallbackFontFamily);
			settings.Save();
			ScrTextCollection.RefreshScrTexts();
		}

		/// <summary>Writes the settings that a new project and a project's settings share (each one that is given).</summary>
		static void WriteSettings(ProjectSettings settings, BaseProjectSettings given)
		{
			SetIfGiven(settings, "FullName", given.fullName);
			SetIfGiven(settings, "Copyright", given.copyright);
			SetIfGiven(settings, "Language", given.language);
			// the language's tag with each subtag in its slot of "code:script:region:variant"
			Match tag = Regex.Match(given.languageId ?? "", @"^([^-]*)(?:-([A-Za-z]{4}))?(?:-([A-Za-z]{2}|[0-9]{3}))?(?:-(.+))?$");
			// For example, "en-Latn-US" gives "en:Latn:US:", "de-DE-1996" gives "de::DE:1996", and
			// "" gives ":::". Only null leaves the setting unchanged.
			SetIfGiven(settings, "LanguageIsoCode", given.languageId == null ? null : string.Join(":", tag.Groups[1], tag.Groups[2], tag.Groups[3], tag.Groups[4]));
			// The versification is stored as its number. A name that doesn't parse, case counting,
			// leaves it as it was.
			if (Enum.TryParse(given.versification, out ScrVersType versification))
				settings.SetSetting("Versification", ((int)versification).ToString());
			// Stored as "type:baseName:baseGuid", with the base parts empty when no such base
			// project is found. Without a type that parses, the base project isn't written.
			if (Enum.TryParse(given.typeOfProject, out ProjectType type))
			{
				ScrText baseProject = ScrTextCollection.Find(given.baseProject);
				settings.SetSetting("TranslationInfo", type + ":" + (baseProject?.Name ?? "") + ":" + (baseProject?.Settings.Guid.Id ?? ""));
			}
		}

		static void SetIfGiven(ProjectSettings settings, string name, string value)
		{
			// Only null means not given; an empty string is written.
			if (value != null)
				settings.SetSetting(name, value);
		}
		#endregion
	}
}
