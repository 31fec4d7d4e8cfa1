/*
 * Declares the interfaces through which the app reaches project content and services. IContent
 * covers installing bundles and repositories, reading and writing project text as HTML, USFM and
 * USX, and notes, biblical terms, interlinear data, spelling, tasks, history, permissions,
 * settings and tracing. Most methods name a project by a string and give a location as separate
 * book, chapter and verse strings. IInitializationManager registers start-up work keyed by
 * InitTask values, each with an action and a stage it depends on, and exposes a count of
 * registered tasks.
 */
using System.Collections.Generic;
using PTLite.jsonInterops;

namespace PTLite
{
	public interface IContent
	{
		void InstallBundle();

		string GetHtmlTemplate();

		string GetHtmlPath();

		void InstallParatextFiles();

		void PreSetupParatext();

		void SetupParatext();

		void InitializeScrTextCollection();

		/// <summary>
		/// Unlike the other setup methods above, which return void, this one returns a bool, so the
		/// caller can learn whether installing assets succeeded.
		/// </summary>
		bool InstallAssets();

		List<RepoInfo> GetInternetRepos();

		List<RepoInfo> GetUSBRepos();

		List<RepoInfo> GetSDCardRepos();

		/// <summary>
		/// Unlike the other repository lookups, this one needs a server address. It also takes a
		/// cancellation check the implementation can query and a callback for rejected connections,
		/// so a Wi-Fi search can be stopped and a refusal handled by the caller.
		/// </summary>
		List<RepoInfo> GetWiFiRepos(string serverAddress, System.Func<bool> isCanceled, System.Action handleRejectedConnection);

		/// <summary>
		/// Returns void, so the resource list reaches the caller only through the callback, which
		/// may run after the method returns. GetLocalResources works the same way.
		/// </summary>
		void GetDBLResources(System.Action<List<ResourceInfo>> resourcesCallback);

		void GetLocalResources(System.Action<List<ResourceInfo>> resourcesCallback);

		/// <summary>
		/// joined defaults to true when the caller omits it.
		/// </summary>
		IEnumerable<Project> GetProjects(bool includeResources, bool includeConsultantNotes, bool includeMarbleProjects, bool joined = true);

		bool GetRepo(string project, string source);

		void EndGetRepos();

		bool IsPresent(string project);

		void ClearBookCache(string project);

		bool InstallResource(string project);

		bool InstallLocalResource(string project);

		void DeleteProject(string repo);

		/// <summary>
		/// Both GetBooks and IsBookInCompletedStage take a ReadOnlyLockStateJSON with the project,
		/// so the caller supplies the lock state.
		/// </summary>
		List<BookInfo> GetBooks(string project, ReadOnlyLockStateJSON readOnlyLockState);

		bool IsBookInCompletedStage(string project, string book, ReadOnlyLockStateJSON readonlyLockState);

		int GetChaptersInBook(string project, string bookId);

		int GetVersesInChapter(string project, string bookId, int chapter);

		/// <summary>
		/// rev picks a revision of the chapter text; GetNumberOfRevs gives the count for a project.
		/// </summary>
		string GetVersionedProjectUsfm(string project, string book, string chapter, int rev);

		/// <summary>
		/// Takes a base and a new USFM text of the same chapter and returns a single USX string
		/// built from the two.
		/// </summary>
		string ConvertUsfmDiffToUsx(string project, string book, string chapter, string usfmBase, string usfmNew,
			bool addIsDominant);

		/// <summary>
		/// The whole request comes in as one JSON string, and the diff is returned as a string.
		/// </summary>
		string GetChaptersDiff(string jsonUsxDiffRequest);
		
		void DeleteResourceCache();

		/// <summary>
		/// Returns the chapter HTML and passes its stylesheet back through the out parameter css;
		/// both hide flags default to false.
		/// </summary>
		string GetProjectHtml(string pane, string project, string book, string chapter, out string css, bool includeAnnotations, bool includeSpellingAnnotations, bool forceReadonly, string view,
			bool hidefootnoteCallers = false, bool hideDerivedStatus = false);

		/// <summary>
		/// Here exact must always be given, while GetProjectUsfm below defaults it to false.
		/// </summary>
		string GetProjectUsx(string project, string book, string chapter, string verse, bool exact);

		string GetProjectUsfm(string project, string book, string chapter, string verse, bool exact = false);

		jsonInterops.ScrTextSettings GetProjectSettings(string project, string book);

		void SetProjectSettings(jsonInterops.ScrTextSettings scrTextSettings);

		void CreateNewProject(NewProjectSettings newProjectSettings);

		JSONProjectLicense GetProjectLicense(string guid);

		void RefreshLicense(string guid);

		void OpenUrl(string url);

		IEnumerable<string> GetFilesForFont(string fontFamily);

		IEnumerable<ProjectAndEnabled> GetConsultantNotesProjectsStateForProject(string project);

		void ApplyConsultantNotesProjectsStateForProject(string project);

		void SetConsultantNotesProjectsStateForProject(string project,
			IEnumerable<ProjectAndEnabled> consultantNotesProjectsState);

		void SetProjectHtml(string project, string book, string chapter, string html, string view);

		void SetProjectUsfm(string project, string book, string chapter, string verse, string usfm);

		string GetProjectCopyrightNotice(string project);

		/// <summary>
		/// start and length are passed by ref, so the implementation can adjust the caller's
		/// selection in place to fit the change from the before text to the after text.
		/// </summary>
		void UpdateSelection(ref int start, ref int length, string before, string after);

		string ConvertHtmlToUsfm(string project, string html);

		/// <summary>
		/// view is a plain string rather than a ProjectViewType. Its default, "Basic", matches the
		/// name of that enum's Basic member, and ConvertUsfmToUsx uses the same default.
		/// </summary>
		string ConvertUsfmToHtml(string project, string usfm, string view = "Basic");

		string ConvertUsfmToUsx(string project, string usfm, string view = "Basic", string book = null, bool includeAnnotations = false);

		string GetFootnote(string project, string book, string chapter, string verse, string id,
			string jsonHtmlFootNote, bool includeAnnotations);

		void ClickOnAnnotation(string project, string id);

		TranslationStatusJS GetTranslationStatusFromAnnotationId(string project, string annotationId);

		string StartCreateNewComment(string project, HtmlSelection htmlSelection);

		string GetCommentFromAnnotationId(string project, string annotationId);

		string GetComment(string project, string id);

		/// <summary>
		/// Takes several projects at once, plus the current location and four filter strings, and
		/// returns all matching comments as a single string.
		/// </summary>
		string GetComments(string[] projects, string currentBook, string currentChapter, string currentVerse, string filter,
			string locationFilter, string tagFilter, string textFilter);

		CommentsJS GetCommentForWord(ProjectAndWord projectAndWord);

		/// <summary>
		/// Although the name is singular, project is an array. Conflict, spelling and biblical-term
		/// tags are opt-in through flags that default to false.
		/// </summary>
		IEnumerable<TagInfoJS> GetProjectTags(string[] project, bool includeConflict = false,
			bool includeSpelling = false, bool includeBiblicalTerm = false);

		void SetProjectTags(string project, List<TagInfoJS> tags);

		IEnumerable<string> GetAllNoteTagIcons(string project);

		bool HasConflictNoteVerseChanged(string project, string threadId);

		/// <summary>
		/// The two-string change listener is supplied when the cache is set up, so the
		/// implementation can report changes back later.
		/// </summary>
		void InitializeBiblicalTermsCache(string project, System.Action<string, string> changeListener);

		string GetBiblicalTerms(jsonInterops.biblicalTerms.BiblicalTermsDataRequest dataRequest, string currentBook,
			string currentChapter, string currentVerse);

		void UpdateBiblicalTerm(jsonInterops.biblicalTerms.UpdateTerm updateTerm);

		void UpdateBiblicalTermOccurrence(jsonInterops.biblicalTerms.UpdateTermOccurrence updateTermOccurrence);

		string GetBiblicalTermOccurrences(jsonInterops.biblicalTerms.TermOccurrence dataRequest, string currentBook,
			string currentChapter, string currentVerse);

		/// <summary>
		/// One overload is scoped to a project and the other takes no arguments.
		/// </summary>
		IEnumerable<Language> GetLanguages(string project);

		IEnumerable<Language> GetLanguages();

		IEnumerable<Language> SuggestLanguages(string text);

		string GetProjectLanguagesCSS(string project);

		string GetProjectsUSFMCSS(string project, string nestId);

		string GetBiblicalTermNotes(jsonInterops.biblicalTerms.TermOccurrence dataRequest);

		string GetBiblicalTermDescription(jsonInterops.biblicalTerms.TermOccurrence dataRequest);

		jsonInterops.Interlinearizer.InterlinearVerseData GetInterlinearVerseWords(string project, string book,
			string chapter, string verse, string glossLanguage);

		void SetInterlinearVerseWords(string project, string book, string chapter, string verse, string glossLanguage,
			jsonInterops.Interlinearizer.InterlinearVerseData interlinearVerseData);

		string ComputeHash(string project, string book, string chapter, string verse);

		string ValidateAnalysis(string project, string text);

		IEnumerable<jsonInterops.Interlinearizer.Lexeme> ParseAnalysis(string project, string text);

		string GetWordAnalyses(string project, string word,
			IEnumerable<jsonInterops.Interlinearizer.Lexeme> existingAnalysis, bool allowGuess);

		IEnumerable<string> GetAllWordAnalyses(string project, string word);

		void DeleteWordAnalysis(string project, string word, string analysis);

		void AddWordAnalysis(string project, string word, string analysis);

		ProjectBookChapterVerse FindNextUnapprovedVerse(string project, string book, string chapter, string verse,
			string glossLanguage);

		IEnumerable<jsonInterops.Interlinearizer.GlossaryEntry> GetGlossaryEntries(string project, string glossLanguage);

		void UpdateGlossaryEntry(string project, string glossLanguage, string form, string oldGloss, string type,
			string newGloss);

		IEnumerable<string> GetLexiconEntries(string project, string glossLanguage, string word, string type);

		void RemoveLexiconEntry(string project, string glossLanguage, string word, string type, string gloss);

		bool UpdateComment(string project, CommentsJS comment, string reviewersName);

		/// <summary>
		/// Read-only. Registration changes go through UpdateRegistration, which takes the details
		/// as a JSON string and returns a bool for success.
		/// </summary>
		bool IsRegistered { get; }

		bool UpdateRegistration(string jsonRegistrationDetails);

		bool IsValidRegistration(string name, string code);

		RegistrationDetails GetRegisteredUser();

		AppInfo GetAppInfo();

		ProjectMeta GetProjectMeta();

		bool CanSaveChapter(string projectName, string bookName, string chapterName);

		bool HasRenderingsPermission(string projectName);

		bool CanEdit(PermissionCheck check);

		void MarkPointInHistory(string projectName, string jsonCommitMessage);

		int GetNumberOfRevs(string projectName);

		bool IsUpper(string project, string str);

		string ToUpper(string project, string str);

		HistoryEntry GetHistoryEntry(string projectName, string[] bookFilter, string[] chapterFilter,
			int distanceFromTip);

		IEnumerable<HistoryEntry> GetHistoryEntries(string projectName, string[] bookFilter,
			string[] chapterFilter, int distanceFromTip = 0, int maxNumberOfEntries = -1);

		/// <summary>
		/// The only string property here with a setter; DirectionString and
		/// ParatextProjectsDirectory below are read-only.
		/// </summary>
		string CurrentLocalization { get; set; }

		string DirectionString { get; }

		string ParatextProjectsDirectory { get; }

		IInitializationManager InitializationManager { get; }

		IEnumerable<LocLanguageInfo> GetLocalizationLanguages();

		string GetLocalizationJSON();

		/// <summary>
		/// Every report field is a string except sendScreenShot. The screenshot itself arrives as a
		/// data-URL string, passed alongside the page html.
		/// </summary>
		string ReportFeedback(string title, string severity, string project, string steps, string repeatable,
			string results, string expectedResults, string organization, bool sendScreenShot, string html,
			string screenshotdataurl);

		/// <summary>
		/// One overload takes an error already split into message and stack text; the other takes
		/// an Exception object.
		/// </summary>
		void ReportException(string message, string stack);

		void ReportException(System.Exception e);

		List<GlobalOption> GetGlobalOptions();

		void SetGlobalOptions(List<GlobalOption> jsonOptions);

		/// <summary>
		/// GlobalState can be replaced as a whole, while WorkspaceState below has only a getter.
		/// </summary>
		GlobalState GlobalState { get; set; }

		WorkspaceState WorkspaceState { get; }

		GlobalState GetWorkspaces(string layoutName = "");

		void SaveWorkspaces(string layoutName, GlobalState gs);

		void DeleteWorkspaceLayout(string layoutName);

		string GetUserWorkspaceLayoutNames();

		void ApplyGlobalOptions();

		bool IsResource(string project);

		bool IsNoteOnlyProject(string project);

		bool IsEnhancedResource(string project);

		string GetFullName(string project);

		/// <summary>
		/// Each trace level has a plain string overload and a params overload for extra arguments;
		/// TraceFlush takes no arguments.
		/// </summary>
		void TraceFlush();

		void TraceInformation(string traceinfo);

		void TraceInformation(string traceinfo, params object[] args);

		void TraceWarning(string traceinfo);

		void TraceWarning(string traceinfo, params object[] args);

		void TraceError(string traceinfo);

		void TraceError(string traceinfo, params object[] args);

		/// <summary>
		/// SearchFilter and SearchRestriction come from the jsonInterops search enums, and limit
		/// defaults to 1000 when it is omitted.
		/// </summary>
		IEnumerable<SearchResult> Search(string searchProject, string searchText, SearchFilter filter,
			SearchRestriction restriction, string book, string chapter, bool matchCase,
			bool onlyVerseText, string[] bookList, int limit = 1000);

		IEnumerable<CheckResult> RunBasicChecks(string project, string[] checks, string[] books, int firstChapter = -1, int lastChapter = -1);

		IEnumerable<CheckDefinition> GetAvailableChecksNames();

		/// <summary>
		/// Try-style parse: the bool reports success, and the parts come back through three out
		/// strings, which the language requires the implementation to assign on every return path.
		/// </summary>
		bool ParseVerseRef(string scrTextName, string verseRef, out string book, out string chapter, out string verse);

		void RequestInstallFont();

		string AutoCorrect(string project, string context);

		int DetermineAutoCorrectContextNeeded(string project);

		void MarkThreadRead(string project, string commentId);

		void ImportProjectFromURL(string url);

		string TakeScreenshot(string htmlDump);

		bool IsAppClosing();

		/// <summary>
		/// State is keyed by both project and ViewType, while the save call takes no arguments.
		/// </summary>
		DeviceOnlyPersistedScrTextState GetDeviceOnlyPersistedScrTextState(string project, ViewType viewType);

		void SetDeviceOnlyPersistedScrTextState(string project, ViewType viewType, DeviceOnlyPersistedScrTextState state);

		void SaveDeviceOnlyPersistedScrTextState();

		string GetLogPageReverse(int pageNum);

		void ResetSettings();

		void ClearCaches();

		bool CanInsertNote(string project);

		string QueryOtherDevices();

		void SetCallback(CSharpObject cSharpObject);

		bool Commit(string projectName, string message);

		void OpenWiFiSettings();

		/// <summary>
		/// These book conversions move between three forms: id string, name string and number.
		/// GetBook returns the whole Book for a number.
		/// </summary>
		string BookIdToName(string id);

		int BookNameToNumber(string bookName);

		string BookNumberToId(int number);

		string BookNumberToName(int number);

		Book GetBook(int number);

		string GreekTrans(string word);

		string HebrewTrans(string word);

		void HideSRProject(string project, bool hide);

		string GetVersificationFile(string name);

		string GetCustomVersificationFile(string project);

		Folder GetFilesAndFolders(string relativePath);

		void DeleteFile(string relativePath);

		string ReadFile(string relativePath);

		WordListEntry[] GetWordList(WordListRequest wordListRequest);

		WordListVerseEntry[] GetWordOccurrence(WordOccurrenceRequest wordOccurrenceRequest);

		WordListEntry GetWordListSingleWord(WordOccurrenceRequest singleWordRequest);

		string GetWordSpellingStatus(WordSpellingStatus WordSpellingStatus);

		void UpdateWordSpellingStatus(WordSpellingStatus updateWordSpellingStatus);

		IEnumerable<WordSpellingStatus> WordListCheckPhraseSpelling(string project, string phrase);

		IEnumerable<SpellingSuggestionResult> GetSpellingSuggestions(string project, string word, int limit);

		IEnumerable<System.Tuple<string, string>> GetProjectStages(string project);

		IEnumerable<MyTaskRowBase> GetMyTasksAndChecks(string project, string book);

		string GetNextBookWithMyTasks(string project, string book, bool forward);

		/// <summary>
		/// Takes an Action to run on the main thread; the void return means no result reaches the
		/// caller.
		/// </summary>
		void BeginInvokeOnMainThread(System.Action a);

		/// <summary>
		/// chapters is an int array, so a single call can cover several chapters of the book.
		/// </summary>
		MyTaskRowBase UpdateTask(string project, string book, string taskId, string action, int[] chapters);

		void RefreshTasksAndChecksCaches(string project, string book, string taskId);

		/// <summary>
		/// Both parallel-passage lookups accept a two-string change listener, as
		/// InitializeBiblicalTermsCache does.
		/// </summary>
		IEnumerable<ParallelPassage> GetParallelPassages(ParallelPassagesRequest request,
			System.Action<string, string> changeListener);

		string GetParallelPassage(ParallelPassageRequest request, System.Action<string, string> changeListener);

		string GetParallelPassageStatus(SingleParallelPassage passage);

		string GetOutdatedPassageDiff(SingleParallelPassage statusRequest);

		string ToggleParallelPassageStatus(SingleParallelPassage passage);

		void SaveTasks(string project);

		string GetProjectImageUrl(string project, string image);

		string GetProjectFileContent(string project, string image);

		IEnumerable<string> GetProjectFigures(string project);

		void AddFigureToProject(string project, string imagePath);

		string LookupFigureFullPath(string uri);

		SLTData GetSLTData(SLTRequest request);

		PlatformDefaults PlatformDefaults { get; }

		void CloseConnection();

		IEnumerable<UserPermissions> GetUserPermissions(string project);

		IEnumerable<string> GetAllOtherPermissions();

		void SetUserPermissions(string project, IEnumerable<UserPermissions> permissions);

		string AddUserToProject(string project, string user);

		void RemoveUserFromProject(string project, string user);

		void ChangeUserRole(string project, string user, string role);

		IEnumerable<string> ReadAutoCorrect(string project);

		void UpdateAutoCorrect(string project, IEnumerable<string> entries);

		IEnumerable<Project> GetSLTDictionaries();

		SLTDictionaryData GetSLTDictionaryData(string name);

		string GetSLTDictionaryFigure(string dictionary, string figure);

		IEnumerable<Project> GetEnhancedResourceProjects();

		IEnumerable<MarbleTokenJS> GetMarbleTokens(string project, string book, string chapter, string verse);

		MarbleLexicalEntryJS GetMarbleLexicalEntry(string dbkey);

		MarbleSourceWord FindMarbleSourceWord(string verseRefString);

		MarbleTokenJS FindMarbleToken(string project, string wordRef);

		MarbleSemanticLexicalDomainJS GetMarbleSemanticDomain(string book, string domainId);

		IEnumerable<MarbleSelectedSenseJS> FindMarbleDomainEntries(string book, string domainId, string languageCode);

		/// <summary>
		/// The token is an opaque object. Pass it back to CancelProgress or ResetProgress to act on
		/// the same operation.
		/// </summary>
		object GetProgressToken();

		void CancelProgress(object progressToken);

		void ResetProgress(object progressToken);

		/// <summary>
		/// previous chooses which direction to look from the given verse.
		/// </summary>
		VerseRefJS GetUnfinishedVerse(VerseRefJS verseRefJS, bool previous);
	}

	public interface IInitializationManager
	{
		/// <summary>
		/// app may be omitted, in which case null is passed.
		/// </summary>
		void BeginInitialize(IApp app = null);

		/// <summary>
		/// InitTask is a [Flags] enum, so dependOn can combine several stages with | or be
		/// InitTask.None.
		/// </summary>
		void AddTask(InitTask task, System.Action a, InitTask dependOn);

		/// <summary>
		/// Tasks are removed by InitTask value alone; no action is passed.
		/// </summary>
		void RemoveTask(InitTask task);

		int NumberOfTasks { get; }

		void OnLog(string logMessage);

		void Clear();
	}
}
