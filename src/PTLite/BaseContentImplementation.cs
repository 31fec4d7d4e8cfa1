using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json;
using Paratext.Data;
using Paratext.Data.Archiving;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Themes;
using Paratext.Data.Users;
using Paratext.InternalShared.ScriptureEditor;
using Paratext.InternalShared.Utils;
using PTLite.jsonInterops;
using PtxUtils;
using PtxUtils.Fonts;
using SharedNonPortable;
using SharedNonPortable.Checking.Spelling;
using SIL.Scripture;
using Xamarin.Forms;

namespace PTLite
{
	/// <summary>
	/// The platform-neutral part of IContent: what PTLite does over Paratext's libraries.
	/// A platform (AndroidContentImplementation) supplies the device's part.
	/// </summary>
	public abstract partial class BaseContentImplementation : IContent
	{
		/// <summary>
		/// Kept in the app's settings folder, as a dictionary of option key to value.
		/// </summary>
		const string GlobalOptionsFileName = "GlobalOptions.json";

		protected CSharpObject _cSharpObject;
		protected LogTraceListener _logTraceListener;
		protected string _ptliteLogFilePath;
		protected PeerToPeerSendReceivePortEncapsulator _peerToPeerSendReceivePortEncapsulator;
		protected List<InstallableResource> _installableLocalResources;
		protected readonly Lazy<SerializableStringDictionary> lazyMemento = new Lazy<SerializableStringDictionary>(() => new SerializableStringDictionary());

		/// <summary>The app's private files folder.</summary>
		public abstract string Files { get; }

		public IInitializationManager InitializationManager { get; protected set; }

		public abstract void InstallBundle();

		public abstract string GetHtmlTemplate();

		public abstract string GetHtmlPath();

		public abstract void InstallParatextFiles();

		public abstract void PreSetupParatext();

		public abstract void InitializeScrTextCollection();

		public abstract bool InstallAssets();

		public abstract string GetLocalizationJSON();

		public abstract string ParatextProjectsDirectory { get; }

		public abstract string CurrentLocalization { get; set; }

		protected abstract string GetPublicDownloadFolder();

		protected abstract void RequestUSBWritePermissions();

		protected abstract void RequestSDCardWritePermissions();

		protected abstract string GetSDCardMountPoint();

		protected abstract string GetUSBMountPoint();

		protected abstract void InitializeRegistryServer();

		protected abstract void OnSendReceived();

		protected abstract string GetFeedbackScreenShot();

		protected abstract string GetFeedbackHtml();

		public virtual void SetCallback(CSharpObject cSharpObject)
		{
			_cSharpObject = cSharpObject;
		}

		public virtual void SetupParatext()
		{
			// Both point at Files/paratext, where GetVersificationFile also looks for .vrs files.
			ScrStylesheet.DefaultStylesheetDirectory = Path.Combine(Files, "paratext");
			ParatextInfo.BaseFolder = Path.Combine(Files, "paratext");
			TraceInformation("SetupParatext for {0}",
				string.IsNullOrEmpty(RegistrationInfo.DefaultUser.Name) ? "an unregistered user" : RegistrationInfo.DefaultUser.Name);
		}

		public virtual void BeginInvokeOnMainThread(Action a)
		{
			Device.BeginInvokeOnMainThread(a);
		}

		public virtual bool IsAppClosing() => false;

		public virtual void CloseConnection()
		{
		}

		public virtual void ClearCaches()
		{
			// Here clearing caches only flushes the trace.
			TraceFlush();
		}

		#region options and state
		/// <summary>A JSON file of the app's settings folder, read as a dictionary (an empty one when the file isn't there).</summary>
		Dictionary<string, T> ReadSettingsFile<T>(string fileName)
		{
			string path = Path.Combine(Files, "settings", fileName);
			// A missing file gives an empty dictionary; a file that is not valid JSON throws.
			return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, T>>(File.ReadAllText(path)) : new Dictionary<string, T>();
		}

		/// <summary>Writes a dictionary to a JSON file of the app's settings folder.</summary>
		void WriteSettingsFile<T>(string fileName, Dictionary<string, T> values)
		{
			// Needed before the first write; it does nothing when the folder exists.
			Directory.CreateDirectory(Path.Combine(Files, "settings"));
			// Replaces the whole file, so it holds only the values passed in.
			File.WriteAllText(Path.Combine(Files, "settings", fileName), JsonConvert.SerializeObject(values));
		}

		/// <summary>
		/// The label is the key. Normal options go under General, all others under Advanced. Each
		/// value is both label and value; with none the list is empty.
		/// </summary>
		static GlobalOption Option(string key, string currentValue, GlobalOptionType type, params string[] values)
		{
			return new GlobalOption
			{
				key = key,
				label = key,
				category = type == GlobalOptionType.Normal ? GlobalOptionCategory.General : GlobalOptionCategory.Advanced,
				context = GlobalOptionContext.All,
				type = type,
				currentValue = currentValue,
				values = values.Select(v => new GlobalOptionValue { label = v, value = v }).ToList(),
			};
		}

		public virtual List<GlobalOption> GetGlobalOptions()
		{
			var options = new List<GlobalOption>
			{
				Option(SettingsAdapter.InterfaceLanguage, CurrentLocalization ?? "en", GlobalOptionType.Normal),
				Option(SettingsAdapter.DarkMode, "Light", GlobalOptionType.Normal, "Light", "Dark"),
				Option(SettingsAdapter.FontScale, PlatformDefaults.DefaultFontScale, GlobalOptionType.Normal),
				Option(SettingsAdapter.AutoHideToolbars, "false", GlobalOptionType.Normal, "true", "false"),
				Option(SettingsAdapter.AllowInternetKey, "true", GlobalOptionType.Advanced, "true", "false"),
				Option(SettingsAdapter.AutoCorrect, "true", GlobalOptionType.Advanced, "true", "false"),
				Option(SettingsAdapter.DisableSynchronizeVersesKey, "false", GlobalOptionType.Advanced, "true", "false"),
				Option(SettingsAdapter.IndependantWorkspaceNavigation, "false", GlobalOptionType.Advanced, "true", "false"),
				Option(SettingsAdapter.AllProjectsReadOnly, "false", GlobalOptionType.Advanced, "true", "false"),
			};
			// Priority follows list order: the interface language is 0, the read-only setting 8.
			for (int i = 0; i < options.Count; i++)
				options[i].priority = i;
			// Saved values replace the defaults only for listed keys. Other keys in the file are
			// ignored.
			var saved = ReadSettingsFile<string>(GlobalOptionsFileName);
			foreach (var option in options.Where(o => saved.ContainsKey(o.key)))
				option.currentValue = saved[option.key];
			return options;
		}

		public virtual void SetGlobalOptions(List<GlobalOption> jsonOptions)
		{
			// The file is replaced by exactly these options, so one left out loses its saved
			// value. Duplicate keys make ToDictionary throw.
			WriteSettingsFile(GlobalOptionsFileName, jsonOptions.ToDictionary(o => o.key, o => o.currentValue));
			if (_cSharpObject != null)
				_cSharpObject.State.GlobalOptions = GetGlobalOptions(); // what getGlobalOptions gives the page
		}

		public virtual void ApplyGlobalOptions()
		{
			var settings = new SettingsAdapter(GetGlobalOptions());
			string language = settings.Value[SettingsAdapter.InterfaceLanguage];
			// An empty language keeps the current localization, and an unchanged one is not set
			// again.
			if (!string.IsNullOrEmpty(language) && language != CurrentLocalization)
				CurrentLocalization = language;
			// Any value other than "Dark" means the light theme.
			App.DarkMode = settings.Value[SettingsAdapter.DarkMode] == "Dark";
			ColorTheme.Current = App.DarkMode ? ColorTheme.Dark : ColorTheme.Light;
			InternetAccess.Status = settings.Bool[SettingsAdapter.AllowInternetKey] ? InternetAccessStatus.Available : InternetAccessStatus.Disabled;
		}

		public virtual GlobalState GlobalState { get; set; } = new GlobalState();

		/// <summary>
		/// Follows GlobalState, so replacing GlobalState changes this too.
		/// </summary>
		public virtual WorkspaceState WorkspaceState => GlobalState.CurrentActiveWorkspace;

		public virtual PlatformDefaults PlatformDefaults { get; } = new PlatformDefaults { DefaultFontScale = "1" };

		public virtual string DirectionString =>
			new CultureInfo(CurrentLocalization ?? "en").TextInfo.IsRightToLeft ? "rtl" : "ltr";

		public virtual AppInfo GetAppInfo()
		{
			return new AppInfo
			{
				packageName = Platform.PackageName,
				packageVersion = Platform.PackageVersion,
				webViewWidth = App.ScreenWidth,
				webViewHeight = App.ScreenHeight,
			};
		}

		public virtual RegistrationDetails GetRegisteredUser()
		{
			var user = RegistrationInfo.DefaultUser;
			return new RegistrationDetails { name = user.Name, code = user.RegistrationCode };
		}

		public virtual ProjectMeta GetProjectMeta()
		{
			return new ProjectMeta
			{
				numberOfProjects = ScrTextCollection.ScrTexts(IncludeProjects.ScriptureOnly).Count(),
				numberOfProjectsAndResources = ScrTextCollection.ScrTexts(IncludeProjects.AllAccessible).Count(),
				readOnlyLockEnabled = GlobalState.ReadOnlyLockState.enabled,
				readOnlyLockPassword = GlobalState.ReadOnlyLockState.password,
			};
		}
		#endregion

		#region projects, books and versifications
		public virtual IEnumerable<Project> GetProjects(bool includeResources, bool includeConsultantNotes, bool includeMarbleProjects, bool joined = true)
		{
			return ScrTextCollection.ScrTexts(includeResources ? IncludeProjects.AllAccessible : IncludeProjects.ScriptureOnly)
				.Where(s => includeConsultantNotes || !IsNoteOnly(s))
				.Where(s => includeMarbleProjects || !(s is Paratext.Marble.MarbleScrText))
				.Select(ProjectOf)
				.ToList();
		}

		/// <summary>
		/// Name and full name fill both pairs of the Project's fields.
		/// </summary>
		static Project ProjectOf(ScrText s) => new Project(s.Name, s.Settings.FullName, s.Name, s.Settings.FullName, s.IsResourceProject, s.Settings.LanguageName);

		public virtual string GetFullName(string project) => ScrTextCollection.Find(project)?.Settings.FullName;

		public virtual string GetProjectCopyrightNotice(string project)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			return scrText == null ? null : scrText.Settings.Copyright ?? "";
		}

		public virtual void DeleteProject(string repo)
		{
			ScrText scrText = ScrTextCollection.Find(repo);
			if (scrText != null)
				new PTLiteProjectDeleter().DeleteProject(scrText);
		}

		/// <summary>The books of the project (none for an unknown project); in review mode, those its restricted stages allow.</summary>
		public virtual List<BookInfo> GetBooks(string project, ReadOnlyLockStateJSON readOnlyLockState)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			if (scrText == null)
				return new List<BookInfo>();
			// Books are filtered only when the lock is on and this project has restricted stages.
			bool restricted = readOnlyLockState != null && readOnlyLockState.enabled &&
				(readOnlyLockState.restrictedStages?.Any(s => s.name == project) ?? false);
			return scrText.BooksPresentSet.SelectedBookNumbers
				.Select(bookNum => new BookInfo(Canon.BookNumberToId(bookNum), EnglishBookNames.Name(bookNum), bookNum, ChaptersInBook(scrText, bookNum)))
				.Where(book => !restricted || IsBookInCompletedStage(project, book.bookCode, readOnlyLockState))
				.ToList();
		}

		/// <summary>Looks for the project's book files again (after books were added).</summary>
		public virtual void ClearBookCache(string project) => ScrTextCollection.Find(project)?.Settings.ClearBooksPresent();

		/// <summary>The chapters of a book the project has (0 when it doesn't): as many as its versification gives the book, or
		/// for a book the versification has none of (front matter, glossary...) as many as the text has (0 when they are out of order).</summary>
		static int ChaptersInBook(ScrText scrText, int bookNum)
		{
			if (!scrText.BooksPresentSet.IsSelected(bookNum))
				return 0;
			// The versification gives 0 for a book it has no chapters for. Then the text's own
			// chapters are counted.
			int chapters = scrText.Settings.Versification.GetLastChapter(bookNum);
			try
			{
				return chapters > 0 ? chapters : ScrText.SplitIntoChapters(scrText.Name, bookNum, scrText.GetText(bookNum)).Count;
			}
			catch (ChapterizationException)
			{
				return 0;
			}
		}

		public virtual int GetChaptersInBook(string project, string bookId)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			return scrText == null ? 0 : ChaptersInBook(scrText, Canon.BookIdToNumber(bookId));
		}

		/// <summary>The verses of a chapter in the project's versification; 0 for an unknown project, a book it doesn't have, or a chapter past the end.</summary>
		public virtual int GetVersesInChapter(string project, string bookId, int chapter)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			int bookNum = Canon.BookIdToNumber(bookId);
			if (scrText == null || !scrText.BooksPresentSet.IsSelected(bookNum))
				return 0;
			return scrText.Settings.Versification.GetLastVerse(bookNum, chapter);
		}

		public virtual string BookIdToName(string id) => EnglishBookNames.Name(Canon.BookIdToNumber(id));

		public virtual int BookNameToNumber(string bookName) => EnglishBookNames.Number(bookName);

		public virtual string BookNumberToId(int number)
		{
			string id = Canon.BookNumberToId(number);
			// An out-of-range number gives "", passed on as null.
			return id == "" ? null : id;
		}

		public virtual string BookNumberToName(int number) => EnglishBookNames.Name(number);

		public virtual Book GetBook(int number)
		{
			return new Book
			{
				bookNum = number,
				bookId = BookNumberToId(number),
				bookName = EnglishBookNames.Name(number),
				oldTestament = Canon.IsBookOT(number),
				newTestament = Canon.IsBookNT(number),
			};
		}

		/// <summary>The text of a versification file of the app's Paratext files (name without ".vrs"), or null when there is none.</summary>
		public virtual string GetVersificationFile(string name)
		{
			// Only a bare name is accepted. A name with a folder part, such as "../x", returns
			// null, so only files directly in the paratext folder are read.
			if (string.IsNullOrEmpty(name) || Path.GetFileName(name) != name)
				return null;
			string path = Path.Combine(Files, "paratext", name + ".vrs");
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		/// <summary>The text of the project's custom.vrs, or null when the project has none (or is unknown).</summary>
		public virtual string GetCustomVersificationFile(string project)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			if (scrText == null || !scrText.FileManager.Exists(ProjectSettings.CustomVersificationFileName))
				return null;
			return scrText.FileManager.ReadAllText(ProjectSettings.CustomVersificationFileName);
		}
		#endregion

		#region USFM and USX
		/// <summary>
		/// The USFM of a book (no chapter), a chapter (verse "-1" or none) or a verse (see ScrText.GetVerseText); null for an
		/// unknown project or book.
		/// </summary>
		public virtual string GetProjectUsfm(string project, string book, string chapter, string verse, bool exact = false)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			int bookNum = Canon.BookIdToNumber(book);
			// An unknown book id gives book number 0.
			if (scrText == null || bookNum == 0)
				return null;
			if (string.IsNullOrEmpty(chapter))
				return scrText.GetText(bookNum);
			if (string.IsNullOrEmpty(verse) || verse == "-1")
				return scrText.GetText(new VerseRef(book, chapter, "0", scrText.Settings.Versification), true, false);
			return scrText.GetVerseText(new VerseRef(book, chapter, verse, scrText.Settings.Versification), exact);
		}

		public virtual string GetProjectUsx(string project, string book, string chapter, string verse, bool exact)
		{
			string usfm = GetProjectUsfm(project, book, chapter, verse, exact);
			return usfm == null ? null : ConvertUsfmToUsx(project, usfm, book: book);
		}

		/// <summary>USFM as USX (version 3.0), read with the stylesheet; book names the book when the USFM has no \id.</summary>
		public virtual string ConvertUsfmToUsx(string project, string usfm, string view = "Basic", string book = null, bool includeAnnotations = false)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			if (scrText == null)
				return null;
			ScrStylesheet stylesheet = scrText.DefaultStylesheet;
			var usx = new StringBuilder();
			// Without the declaration the USX is a fragment. ToString must wait until the writer
			// is disposed, which flushes it into the builder.
			using (XmlWriter writer = XmlWriter.Create(usx, new XmlWriterSettings { OmitXmlDeclaration = true }))
				UsfmToUsx.ConvertToXmlWriter(stylesheet, UsfmToken.Tokenize(stylesheet, usfm ?? "", false), writer, false, book);
			return usx.ToString();
		}

		/// <summary>Writes a book (no chapter), a chapter (no verse) or a verse of USFM, and tells the page the project changed.</summary>
		public virtual void SetProjectUsfm(string project, string book, string chapter, string verse, string usfm)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			int bookNum = Canon.BookIdToNumber(book);
			// The lock covers the book and is released before the page is told. The event then
			// fires without holding it.
			using (WriteLock writeLock = WriteLockManager.Default.ObtainLock(WriteScope.ProjectText(scrText, bookNum)))
			{
				if (string.IsNullOrEmpty(chapter))
					scrText.PutText(bookNum, 0, usfm, writeLock);
				else if (string.IsNullOrEmpty(verse))
					scrText.PutText(bookNum, int.Parse(chapter), usfm, writeLock);
				else
					scrText.PutVerseText(new VerseRef(book, chapter, verse, scrText.Settings.Versification), usfm, writeLock);
			}
			// The page gets the book alone for a whole book, else book and chapter, e.g. "GEN 3".
			_cSharpObject?.EmitProjectChanged(project, string.IsNullOrEmpty(chapter) ? book : book + " " + chapter);
		}
		#endregion

		#region editing
		/// <summary>
		/// True when the project's text may be written (it is editable and not a resource) and the current user may edit the
		/// chapter (without a chapter, the whole book).
		/// </summary>
		public virtual bool CanSaveChapter(string projectName, string bookName, string chapterName)
		{
			ScrText scrText = ScrTextCollection.Find(projectName);
			// An unparsable chapter becomes 0, asking about the whole book.
			return scrText != null && scrText.Settings.Editable && !scrText.IsResourceProject && scrText.Permissions.CanEdit(
				Canon.BookIdToNumber(bookName ?? ""), int.TryParse(chapterName, out int chapter) ? chapter : 0, null, PermissionSet.Paratext);
		}

		/// <summary>
		/// Writes a chapter from a view's HTML: the view's reverse transform gives its USFM (an unknown view is the default
		/// view), and the verses whose USFM is unchanged keep the book file's own text, whitespace and line breaks included
		/// (a changed verse keeps the line break or space that ended it).
		/// </summary>
		public virtual void SetProjectHtml(string project, string book, string chapter, string html, string view)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			// Verse 1 only fixes book and chapter.
			var verseRef = new VerseRef(book, chapter, "1", scrText.Settings.Versification);
			var converter = new ViewUsfmXhtmlConverter(ScriptureViewSource.Instance.GetViewByName(view), scrText, verseRef.BookNum,
				new List<AnnotationSource>(), AllNotes);
			// A view whose reverse transform gives no string can't be saved.
			string usfm = converter.XhtmlToUsfm(html, null) as string ?? throw new ArgumentException($"The {view} view can't be saved");
			// Keyed by verse label; the text before the first verse has the key "". A label that
			// repeats keeps its first verse.
			Dictionary<string, string> oldVerses = ScrText.SplitIntoVerses(scrText.GetText(verseRef, true, false))
				.GroupBy(VerseLabel).ToDictionary(verses => verses.Key, verses => verses.First());
			// Comparing normalized USFM lets a verse that changed only in spacing keep the file's
			// text.
			string Normalize(string text) => UsfmToken.NormalizeUsfm(converter.ScrStylesheet, text, false, scrText.RightToLeft, scrText);
			// A new verse label is taken as is. A changed "\v 3 new " after an old "\v 3 old\n"
			// becomes "\v 3 new\n".
			usfm = string.Concat(ScrText.SplitIntoVerses(usfm).Select(verse => !oldVerses.TryGetValue(VerseLabel(verse), out string old) ? verse
				: Normalize(old) == Normalize(verse) ? old : verse.TrimEnd() + old.Substring(old.TrimEnd().Length)));
			// Writes the whole chapter, so SetProjectUsfm takes the lock and tells the page.
			SetProjectUsfm(project, book, chapter, null, usfm);
		}

		/// <summary>
		/// A footnote the page shows, from its HTML (<paramref name="jsonHtmlFootNote"/>): its USFM through the reverse
		/// transform, its USX, and whether the project may be edited.
		/// </summary>
		public virtual string GetFootnote(string project, string book, string chapter, string verse, string id, string jsonHtmlFootNote, bool includeAnnotations)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			var converter = new ViewUsfmUsxConverter(ScriptureViewSource.Instance.GetViewByName("BasicPlus"), scrText, Canon.BookIdToNumber(book),
				new List<AnnotationSource>(), AllNotes);
			// The cast throws when the view gives no string.
			string usfm = (string)converter.XhtmlToUsfm(jsonHtmlFootNote, null);
			return JsonConvert.SerializeObject(new FootnoteJS
			{
				project = project,
				footnoteId = id,
				usfm = usfm,
				usx = converter.UsfmToUsx(usfm, includeAnnotations),
				editable = CanSaveChapter(project, book, chapter),
				book = book,
				chapter = chapter,
				verse = verse,
			});
		}

		/// <summary>The "\v 3" that a verse of <see cref="ScrText.SplitIntoVerses"/> starts with ("" before the first verse).</summary>
		static string VerseLabel(string verse) => Regex.Match(verse, @"^\\v\s+\S+").Value;
		#endregion

		#region figures
		/// <summary>The path of a figure (a file name) in the project's figures folder, its name's case aside; null for an unknown project.</summary>
		static string FigurePath(string project, string image)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			// Only the image's file name is used, so a path given with it can't point outside the
			// figures folder.
			return scrText == null || string.IsNullOrEmpty(image) ? null
				: FileUtilsEx.FixCase(scrText.FileManager.MakeSureFigureIsAccessible(Path.GetFileName(image)));
		}

		/// <summary>The names of the files in the project's figures folder (none for an unknown project).</summary>
		public virtual IEnumerable<string> GetProjectFigures(string project)
		{
			string folder = ScrTextCollection.Find(project)?.FileManager.FiguresDirectory;
			return folder != null && Directory.Exists(folder)
				? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToList()
				: new List<string>();
		}

		/// <summary>A file: URL of a figure of the project, or null when it has no such figure.</summary>
		public virtual string GetProjectImageUrl(string project, string image)
		{
			string path = FigurePath(project, image);
			return path != null && File.Exists(path) ? UriHelper.CreateUri(path).AbsoluteUri : null;
		}

		/// <summary>A figure of the project as a data URL ("data:image/png;base64,..."), or null when it has no such figure.</summary>
		public virtual string GetProjectFileContent(string project, string image)
		{
			string path = FigurePath(project, image);
			if (path == null || !File.Exists(path))
				return null;
			// The extension is lower-cased and "jpg" becomes "jpeg". "Photo.PNG" gives
			// "data:image/png;base64,...". Other extensions are used as they are.
			string type = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
			return $"data:image/{(type == "jpg" ? "jpeg" : type)};base64,{Convert.ToBase64String(File.ReadAllBytes(path))}";
		}

		/// <summary>Copies an image (a path, or a name <see cref="LookupFigureFullPath"/> knows) into the project's figures folder.</summary>
		public virtual void AddFigureToProject(string project, string imagePath)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			// An existing path is used first, then LookupFigureFullPath. Neither gives
			// FileNotFoundException.
			string source = File.Exists(imagePath) ? imagePath
				: LookupFigureFullPath(imagePath) ?? throw new FileNotFoundException($"No image {imagePath}", imagePath);
			string target = scrText.FileManager.MakeSureFigureIsAccessible(Path.GetFileName(source));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			// A figure of the same name is overwritten.
			File.Copy(source, target, true);
		}

		/// <summary>The full path of a file the user picked; here, where nothing is picked, of a file at that path (null when there is none).</summary>
		public virtual string LookupFigureFullPath(string uri) => File.Exists(uri) ? Path.GetFullPath(uri) : null;
		#endregion

		#region chapters as HTML
		const ShowNotes AllNotes = ShowNotes.Footnotes | ShowNotes.CrossReferences | ShowNotes.ExtendedFootnotes | ShowNotes.ExtendedCrossReferences;

		/// <summary>The fonts installed on the device, for the CSS's @font-face rules.</summary>
		static IEnumerable<string> FontFamilies =>
			(FontFileFinder.Default as CrossPlatformFontFileFinder)?.GetFontFamilies().ToList() ?? new List<string>();

		/// <summary>
		/// A chapter of a project in a view (BasicPlus, FormattedPlus...) as HTML, with the CSS that shows it; a resource's
		/// chapters are cached. The chapter's annotations are its notes and derived status (see ChapterAnnotationSources)
		/// and, with includeSpellingAnnotations, its misspelt words. The view's transform gets the pane, whether the text is read-only and
		/// whether footnote callers are hidden as the parameters "pane", "readonly" and "hideFootnoteCallers".
		/// </summary>
		public virtual string GetProjectHtml(string pane, string project, string book, string chapter, out string css, bool includeAnnotations,
			bool includeSpellingAnnotations, bool forceReadonly, string view, bool hidefootnoteCallers = false, bool hideDerivedStatus = false)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			var verseRef = new VerseRef(book, chapter, "1", scrText.Settings.Versification);
			if (verseRef.BookNum == 0 || verseRef.ChapterNum < 1)
				throw new ArgumentException($"Not a book and chapter: {book} {chapter}");
			// A cached chapter is returned before anything is built. Null means no cached HTML.
			string html = ResourceTransformCacher.Get(scrText, verseRef, out css, view);
			if (html != null)
				return html;
			var extraParams = new[]
			{
				Tuple.Create("pane", (object)(pane ?? "")),
				Tuple.Create("readonly", (object)(forceReadonly || !scrText.Settings.Editable || scrText.IsResourceProject)),
				Tuple.Create("hideFootnoteCallers", (object)hidefootnoteCallers),
			};
			var converter = new ViewUsfmXhtmlConverterWithFallbackFont(ScriptureViewSource.Instance.GetViewByName(view), scrText,
				verseRef.BookNum, ChapterAnnotationSources(scrText, includeAnnotations, hideDerivedStatus)
				.Concat(includeSpellingAnnotations ? new[] { SpellingAnnoatationSources.Get(scrText) } : new AnnotationSource[0]).ToList(), AllNotes, extraParams);
			html = converter.UsfmToXhtml(scrText.GetText(verseRef, true, true));
			// The CSS is made at scale 1.0.
			css = converter.GetCss(1.0, FontFamilies);
			ResourceTransformCacher.Set(scrText, verseRef, html, css, view);
			return html;
		}

		/// <summary>USFM of a project (its book from its \id line, if it has one) as a view's HTML, without annotations.</summary>
		public virtual string ConvertUsfmToHtml(string project, string usfm, string view = "Basic")
		{
			ScrText scrText = ScrTextCollection.Get(project);
			// "\id GEN ..." gives GEN. USFM without \id is converted with book number 0.
			Match id = Regex.Match(usfm ?? "", @"\\id\s+(\w+)");
			int bookNum = id.Success ? Canon.BookIdToNumber(id.Groups[1].Value) : 0;
			var converter = new ViewUsfmXhtmlConverterWithFallbackFont(ScriptureViewSource.Instance.GetViewByName(view), scrText, bookNum,
				new List<AnnotationSource>(), AllNotes);
			return converter.UsfmToXhtml(usfm ?? "");
		}

		/// <summary>The CSS of the fonts of the project's language and of the other languages of the projects on the device.</summary>
		public virtual string GetProjectLanguagesCSS(string project)
		{
			return CSSCreator.CreateLanguagesCss(FontFamilies, new List<ScrText> { ScrTextCollection.Get(project) });
		}

		/// <summary>The CSS of the project's USFM markers; with <paramref name="nestId"/> each rule applies only inside the element of that id.</summary>
		public virtual string GetProjectsUSFMCSS(string project, string nestId)
		{
			string css = CSSCreator.CreateUsfmCss(ScrTextCollection.Get(project), 1.0, false, FontFamilies);
			if (string.IsNullOrEmpty(nestId))
				return css;
			// The regex finds each rule, at the start or after a "}", and prefixes its selectors.
			// Nest "pane" turns "p, .q {" into "\n#pane p, #pane .q {". At-rules such as
			// @font-face are left as they are.
			return Regex.Replace(css, @"(?<=^|\})([^{}]+)\{", rule => rule.Groups[1].Value.Trim().StartsWith("@") ? rule.Value :
				"\n" + string.Join(", ", rule.Groups[1].Value.Split(',').Select(selector => "#" + nestId + " " + selector.Trim())) + " {");
		}

		/// <summary>Removes the cached HTML of resources' chapters.</summary>
		public virtual void DeleteResourceCache() => ResourceTransformCacher.Delete();

		/// <summary>
		/// Reads a reference such as "GEN 1:1" in the project's versification (English for an unknown project); false, with
		/// nulls, when it isn't one.
		/// </summary>
		public virtual bool ParseVerseRef(string scrTextName, string verseRef, out string book, out string chapter, out string verse)
		{
			// Set first so that a false return leaves all three null.
			book = chapter = verse = null;
			try
			{
				// An unknown project is read in English versification. Only ArgumentException is
				// caught; other exceptions reach the caller.
				var parsed = new VerseRef(verseRef, ScrTextCollection.Find(scrTextName)?.Settings.Versification ?? ScrVers.English);
				book = parsed.Book;
				chapter = parsed.Chapter;
				verse = parsed.Verse;
				return true;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}
		#endregion

		#region tracing
		public virtual void TraceFlush() => Trace.Flush();

		public virtual void TraceInformation(string traceinfo) => Trace.TraceInformation(traceinfo);

		public virtual void TraceInformation(string traceinfo, params object[] args) => Trace.TraceInformation(traceinfo, args);

		public virtual void TraceWarning(string traceinfo) => Trace.TraceWarning(traceinfo);

		public virtual void TraceWarning(string traceinfo, params object[] args) => Trace.TraceWarning(traceinfo, args);

		public virtual void TraceError(string traceinfo) => Trace.TraceError(traceinfo);

		public virtual void TraceError(string traceinfo, params object[] args) => Trace.TraceError(traceinfo, args);
		#endregion

		#region peer to peer
		/// <summary>
		/// These forward the peer-to-peer events to the page object and throw
		/// NullReferenceException before SetCallback has given one.
		/// </summary>
		protected bool? PeerToPeerSendReceivePortEncapsulator_RequestPermission(string address, string deviceLabel) =>
			_cSharpObject.WifiDirectPermissions.IsPermissionGranted(address, deviceLabel);

		protected void PeerToPeerSendReceivePortEncapsulatorOnReleasePermission(string address) =>
			_cSharpObject.WifiDirectPermissions.EndGrantPermission(address);

		protected void PeerToPeerSendReceivePortEncapsulatorOnNumberOfProjectsChanged() =>
			_cSharpObject.UpdateNumberOfProjectsMeta();

		protected void PeerToPeerSendReceivePortEncapsulatorOnReloadProject(string project) =>
			_cSharpObject.EmitProjectChanged(project);
		#endregion

		#region not implemented

		public virtual void UpdateSelection(ref int start, ref int length, string before, string after) => throw new NotImplementedException();

		public virtual string ConvertHtmlToUsfm(string project, string html) => throw new NotImplementedException();

		public virtual bool IsResource(string project) => throw new NotImplementedException();

		public virtual void SaveDeviceOnlyPersistedScrTextState() => throw new NotImplementedException();
		#endregion
	}
}
