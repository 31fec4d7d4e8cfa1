using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PTLite.jsInterops;
using PTLite.jsonInterops;
using PTLite.jsonInterops.biblicalTerms;
using PTLite.jsonInterops.Interlinearizer;
using SharedNonPortable;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PTLite
{
	/// <summary>
	/// Provide JavaScript PTL.csharp runtime interface.
	/// </summary>
	[Preserve]
	[JSInterop("csharp")]
	public class CSharpObject
	{
		/// <summary>
		/// Create a CSharpObject interop object.
		/// </summary>
		/// <param name="resources">Provides access to methods to access various views and options.</param>
		/// <param name="webView">Hybrid html/javascript view</param>
		/// <param name="app">Application state represents high level application state, such as readonly status.</param>
		public CSharpObject(IContent resources, IHybridWebView webView, IApp app)
		{
			// _projectChangedNotifier and WifiDirectPermissions both need _webView, so it must be
			// assigned before them.
			_resources = resources;
			_app = app;
			_webView = webView;
			_projectChangedNotifier = new ProjectChangedNotifier(_webView);
			// Permission window in seconds.
			WifiDirectPermissions = new WifiDirectPermissions(_webView, 180); // 3 minutes
			// The callback is registered with the resources before State and the global options
			// are set up.
			_resources.SetCallback(this);
			State = new State(_webView);
			// Global options are loaded once here. Later changes reach State through the same
			// object, which ChangeLocalization modifies and saves.
			State.GlobalOptions = _resources.GetGlobalOptions();
			// Replaces the Xamarin.Forms default dispatcher with the one from the resources.
			BeginInvokeOnMainThread = _resources.BeginInvokeOnMainThread;
		}

		internal State State { get; }

		/// <summary>
		/// Notifies that a javascript modal dialog is shown.
		/// </summary>
		public event Action<bool> ModalDialogStateChanged = delegate { };

		/// <summary>
		/// True if in a modal UI State.
		/// </summary>
		public bool InModalState { get { return _modalState > 0; } }

		/// <summary>
		/// Counter, not a flag, so overlapping dialogs are handled; only SetModalDialogShown(bool)
		/// changes it and it never goes below zero.
		/// </summary>
		private int _modalState = 0;
		/// <summary>
		/// Set only from JavaScript through SetWifiDirectRequestPermissionDialogShown; it does not
		/// change _modalState itself.
		/// </summary>
		private bool _wifiDirectRequestPermissionDialogShown = false;

		/// <summary>
		/// True if in a modal UI State except the wifidirectRequestPermissionDialog is ignored.
		/// </summary>
		public bool WifiDirectInModalState { get { return _modalState > (_wifiDirectRequestPermissionDialogShown ? 1 : 0); } }

		/// <summary>
		/// Notifies that a new ReactDisplayState is avaliable. NOTE: this event may be called repeatedly.
		/// </summary>
		public event Action<string, ViewType, bool> ActivePanelChanged = delegate { };

		/// <summary>
		/// Notifies that a chapter was saved.
		/// </summary>
		internal event Action<string> AfterSave = delegate { };

		/// <summary>
		/// Notify that react update has been performed.
		/// </summary>
		private event Action ReactUpdateComplete = delegate { };

		/// <summary>
		/// Provides manager class to grant wifidirect permissions.
		/// </summary>
		public WifiDirectPermissions WifiDirectPermissions { get; }

		/// <summary>
		/// if true, Ready was called.
		/// </summary>
		public bool IsReady { get; protected set; }

		#region callable methods

		/// <summary>
		/// Android Only: ask user to choose what font they want to install.
		/// </summary>
		[Preserve]
		[JSCallableMethod("Android Only: ask user to choose what font they want to install.", tags = "Android")]
		public void RequestInstallFont()
		{
			_resources.RequestInstallFont();
		}

		/// <summary>
		/// Commit current changes to current project with specified commit message.
		/// </summary>
		/// <param name="project">name of project to set active.</param>
		/// <param name="jsonCommitMessage"><see cref="CommitMessage"/></param>
		[Preserve]
		[JSCallableMethod("Commit current changes to current project with specified commit message", argTypes = new Type[] { typeof(string), typeof(CommitMessage) }, tags = "Repo")]
		public void MarkPointInHistory([SimpleData] string project, [JSON] string jsonCommitMessage)
		{
			_resources.MarkPointInHistory(project, jsonCommitMessage);
		}

		/// <summary>
		/// Return the number of commits the current project has.
		/// </summary>
		/// <param name="project">project name, if empty this will return -1.</param>
		/// <returns>The number of commits</returns>
		[Preserve]
		[JSCallableMethod("Return the number of commits the current project has.", tags = "Repo")]
		public int GetNumberOfRevs([SimpleData] string project)
		{
			return _resources.GetNumberOfRevs(project);
		}

		/// <summary>
		/// Get a specified commit details.
		/// </summary>
		/// <param name="jsonHistoryEntryRequest"><see cref="HistoryEntryRequest"/></param>
		/// <returns><see cref="HistoryEntry"/></returns>
		[Preserve]
		[JSCallableMethod("Get a specified commit details.",
			argType = typeof(HistoryEntryRequest),
			returnType = typeof(HistoryEntry),
			tags = "Repo")]
		public string GetHistoryEntry([JSON] string jsonHistoryEntryRequest)
		{
			var request = JObject.Parse(jsonHistoryEntryRequest).ToObject<HistoryEntryRequest>();
			var result = _resources.GetHistoryEntry(request.project, request.bookFilter, request.chapterFilter, request.distanceFromTip);
			// A null entry is returned as null rather than as JSON.
			return (result == null) ? null : JObject.FromObject(result).ToString();
		}

		/// <summary>
		/// Get a specified set of commits.
		/// </summary>
		/// <param name="jsonHistoryEntryRequest"><see cref="HistoryEntryRequest"/></param>
		/// <returns><see cref="HistoryEntry"/></returns>
		[Preserve]
		[JSCallableMethod("Get a specified set of commits.",
			argType = typeof(HistoryEntryRequest),
			returnType = typeof(HistoryEntry),
			tags = "Repo")]
		public string GetHistoryEntries([JSON] string jsonHistoryEntryRequest)
		{
			var request = JObject.Parse(jsonHistoryEntryRequest).ToObject<HistoryEntryRequest>();
			IEnumerable<PTLite.jsonInterops.HistoryEntry> result = null;
			try
			{
				// At most two attempts are made, and only InvalidOperationException triggers the
				// retry. Any other exception propagates to the caller.
				result = _resources.GetHistoryEntries(request.project, request.bookFilter, request.chapterFilter, 0, -1);
			} catch (InvalidOperationException)
			{
				try
				{
					// This fails occasionally for no apparent reason, so we try again.
					result = _resources.GetHistoryEntries(request.project, request.bookFilter, request.chapterFilter, 0, -1);
				} catch (InvalidOperationException)
				{
					// If the second try fails we give up.
					return null;
				}
			}
			// A null result, or both attempts failing, gives null rather than an empty array.
			return result == null ? null : JArray.FromObject(result)?.ToString();
		}


		/// <summary>
		/// Perform action associated with clicking on an annotation.
		/// </summary>
		/// <param name="jsonProjectAnnotationId">project and annotation id. <see cref="ProjectAnnotationId"/></param>
		[Preserve]
		[JSCallableMethod("Perform action associated with clicking on an annotation.",
			argType = typeof(ProjectAnnotationId),
			tags = "Annotations")]
		public void ClickOnAnnotation([JSON] string jsonProjectAnnotationId)
		{
			var projectAnnotationId = JObject.Parse(jsonProjectAnnotationId).ToObject<ProjectAnnotationId>();
			_resources.ClickOnAnnotation(projectAnnotationId.project, projectAnnotationId.id);
		}

		/// <summary>
		/// Get a Translation Status Annotation based on annotation id.
		/// </summary>
		/// <param name="jsonProjectAnnotationId"><see cref="ProjectAnnotationId"/></param>
		/// <returns><see cref="TranslationStatusJS"/></returns>
		[Preserve]
		[JSCallableMethod("Get a Translation Status Annotation based on annotation id.",
			argType = typeof(ProjectAnnotationId),
			tags = "Annotations")]
		public string GetTranslationStatusFromAnnotationId([JSON] string jsonProjectAnnotationId)
		{
			var request = JObject.Parse(jsonProjectAnnotationId).ToObject<ProjectAnnotationId>();
			var translationStatus = _resources.GetTranslationStatusFromAnnotationId(request.project, request.id);
			// A missing status returns null.
			return translationStatus == null ? null : JObject.FromObject(translationStatus).ToString();
		}

		/// <summary>
		/// Get a comment based on annoataton id. (annotation id is included in the notes annotation in a project view.
		/// </summary>
		/// <param name="jsonProjectAnnotationId"><see cref="ProjectAnnotationId"/></param>
		/// <returns><see cref="CommentJS"/></returns>
		[Preserve]
		[JSCallableMethod("Get a comment based on annoataton id. (annotation id is included in the notes annotation in a project view.",
			argType = typeof(ProjectAnnotationId),
			returnType = typeof(CommentJS),
			tags = "Notes, Annotations")]
		public string GetCommentFromAnnotationId([JSON] string jsonProjectAnnotationId)
		{
			// While the read-only lock is on with notes hidden, no comment is returned and the
			// request is not even parsed.
			if (_app.ReadOnlyLockState.enabled && !_app.ReadOnlyLockState.showNotes)
				return null;
			var request = JObject.Parse(jsonProjectAnnotationId).ToObject<ProjectAnnotationId>();
			return _resources.GetCommentFromAnnotationId(request.project, request.id);
		}

		/// <summary>
		/// Get comment from commentId
		/// </summary>
		/// <param name="jsonCommentId"> <see cref="CommentId"/></param>
		/// <returns><see cref="CommentJS"/></returns>
		[Preserve]
		[JSCallableMethod("Get comment from commentId",
			argType = typeof(CommentId),
			tags = "Notes",
			returnType = typeof(CommentJS))]
		public string GetProjectComment([JSON] string jsonCommentId)
		{
			var request = JObject.Parse(jsonCommentId).ToObject<CommentId>();
			return _resources.GetComment(request.project, request.id);
		}

		/// <summary>
		/// Gets the spelling note comment for a specified project + word.
		/// </summary>
		/// <param name="jsonProjectAndWord">parameters <see cref="ProjectAndWord"/></param>
		/// <returns>a json description of the comment. <see cref="CommentsJS"/></returns>
		[Preserve]
		[JSCallableMethod("Gets the spelling note comment for a specified project + word.",
			argType = typeof(ProjectAndWord),
			returns = "a json description of the comment.",
			returnType = typeof(CommentsJS),
			tags = "Notes")]
		public string GetSpellingWordComment([JSON] string jsonProjectAndWord)
		{
			var request = JObject.Parse(jsonProjectAndWord).ToObject<ProjectAndWord>();
			var comment = _resources.GetCommentForWord(request);
			// A missing comment returns null.
			return (comment == null) ? null : JObject.FromObject(comment).ToString();
		}
		/// <summary>
		/// Returns true if the associated verse usfm has changed since this conflict now has changed
		/// </summary>
		/// <param name="jsonProjectAndCommentId"><see cref="ProjectAndThreadId"/></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Returns true if the associated verse usfm has changed since this conflict now has changed",
			argType = typeof(ProjectAndThreadId),
			tags = "Notes")]
		public bool HasConflictNoteVerseChanged([JSON] string jsonProjectAndCommentId)
		{
			var request = JObject.Parse(jsonProjectAndCommentId).ToObject<ProjectAndThreadId>();
			return _resources.HasConflictNoteVerseChanged(request.project, request.threadId);
		}

		/// <summary>
		/// Change a notes read status to read.
		/// </summary>
		/// <param name="jsonProjectAndCommentId"></param>
		[Preserve]
		[JSCallableMethod("Change a notes read status to read.",
			argType = typeof(ProjectAndThreadId),
			tags = "Notes")]
		public void MarkThreadRead([JSON] string jsonProjectAndCommentId)
		{
			var request = JObject.Parse(jsonProjectAndCommentId).ToObject<ProjectAndThreadId>();
			_resources.MarkThreadRead(request.project, request.threadId);
		}

		/// <summary>
		/// Returns true if user has permision to insert a note.
		/// </summary>
		/// <param name="project">project name</param>
		/// <returns>true if has permission.</returns>
		[Preserve]
		[JSCallableMethod("Returns true if user has permision to insert a note.",
			tags = "Notes, Permissions")]
		public bool CanInsertNote([SimpleData] string project)
		{
			return _resources.CanInsertNote(project);
		}

		/// <summary>
		/// Returns true if user has permission to modify specified chapter.
		/// Deprecated use csharp.canEdit.
		/// </summary>
		/// <param name="jsonProjectBookChapter"><see cref="ProjectBookChapterView"/></param>
		/// <returns>true if user has permission to modify specified chapter.</returns>
		[Preserve]
		[JSCallableMethod("Returns true if user has permission to modify specified chapter.  Deprecated use csharp.canEdit.",
			argType = typeof(ProjectBookChapterView),
			tags = "Authorization, Permissions, Deprecated")]
		public bool CanSaveChapter([JSON] string jsonProjectBookChapter)
		{
			var request = JObject.Parse(jsonProjectBookChapter).ToObject<ProjectBookChapterView>();
			return _resources.CanSaveChapter(request.project, request.book, request.chapter);
		}

		/// <summary>
		/// Returns true if user has permission to edit renderings.
		/// This is deprecated. Use csharp.canEdit.
		/// </summary>
		/// <param name="project">project name.</param>
		/// <returns>true if user has permission to edit renderings.</returns>
		[Preserve]
		[JSCallableMethod("Returns true if user has permission to edit renderings. This is deprecated. Use csharp.canEdit.",
			tags = "BiblicalTerms, Permissions, Authorization, Deprecated")]
		public bool CanEditRenderings([SimpleData] string project)
		{
			return _resources.HasRenderingsPermission(project);
		}

		/// <summary>
		/// Does specifyed project consider specifed char an upper case letter?
		/// Deprecated as I want to move to a csharp.characterCategorizer.isUpper API
		/// </summary>
		/// <param name="jsonProjectString"><see cref="ProjectString"/></param>
		/// <returns>true if the specifed char is an uppercase letter.</returns>
		[Preserve]
		[JSCallableMethod("Does specifyed project consider specifed char an upper case letter? Deprecated as I want to move to a csharp.characterCategorizer.isUpper API",
			tags = "CharacterCategorizer, Deprecated")]
		public bool IsUpper([JSON] string jsonProjectString)
		{
			var request = JObject.Parse(jsonProjectString).ToObject<ProjectString>();
			// @string is the field named "string" in the JSON; the @ lets the C# reserved word be
			// used as a name.
			return _resources.IsUpper(request.project, request.@string);
		}

		/// <summary>
		/// Convert a string to upper case using project character settings.
		/// Deprecated as I want to move to a csharp.characterCategorizer.toUpper API
		/// </summary>
		/// <param name="jsonProjectString"><see cref="ProjectString"/></param>
		/// <returns>returns supplied string in upper case.</returns>
		[Preserve]
		[JSCallableMethod("Convert string to upper case using project character settings. Deprecated as I want to move to a csharp.characterCategorizer.toUpper API",
			tags = "CharacterCategorizer, Deprecated")]
		public string ToUpper([JSON] string jsonProjectString)
		{
			var request = JObject.Parse(jsonProjectString).ToObject<ProjectString>();
			return _resources.ToUpper(request.project, request.@string);
		}

		/// <summary>
		/// Check edit permissions for book/chapter or permission type (Renderings, Spellings, TermsList, Passages, Progress).
		/// For Passages this is permission to approve parallel passages.
		/// </summary>
		/// <param name="jsonPermissionCheck"></param>
		/// <returns><see cref="PermissionCheck"/></returns>
		[Preserve]
		[JSCallableMethod("Check edit permissions for book/chapter or permission type (Renderings, Spellings, TermsList, Passages, Progress). For Passages this is permission to approve parallel passages.",
			argType = typeof(PermissionCheck),
			tags = "Permissions, Authorization")]
		public bool CanEdit([JSON] string jsonPermissionCheck)
		{
			var request = JObject.Parse(jsonPermissionCheck).ToObject<PermissionCheck>();
			return _resources.CanEdit(request);
		}

		/// <summary>
		/// Create a new note at specified selection
		/// </summary>
		/// <param name="jsonHtmlSelection"><see cref="HtmlSelection"/></param>
		/// <returns><see cref="CommentsJS"/></returns>
		[Preserve]
		[JSCallableMethod("Create a new note at specified selection",
			argType = typeof(HtmlSelection),
			returnType = typeof(CommentsJS),
			tags = "Notes")]
		public string CreateNewNote([JSON] string jsonHtmlSelection)
		{
			var request = JObject.Parse(jsonHtmlSelection).ToObject<HtmlSelection>();
			return _resources.StartCreateNewComment(request.project, request);
		}

		/// <summary>
		/// Get Languages used by specified project.
		/// If no project specified will return all languages used by existing projects.
		/// </summary>
		/// <param name="project">project name</param>
		/// <returns>all languages known to this system. <see cref="Language"/></returns>
		[Preserve]
		[JSCallableMethod("Get Languages used by specified project. If no project specified will return all languages used by existing projects.",
			tags = "Language",
			returnType = typeof(IEnumerable<Language>))]
		public string GetLanguages([SimpleData] string project)
		{
			IEnumerable<Language> languages;
			// A null or empty project name lists the languages of all existing projects.
			if (string.IsNullOrEmpty(project))
				languages = _resources.GetLanguages();
			else
				languages = _resources.GetLanguages(project);
			return JArray.FromObject(languages).ToString();
		}

		/// <summary>
		/// Search for language codes that matches text. Max 1000 records
		/// </summary>
		/// <param name="text">partial language or iso639 code text</param>
		/// <returns><see cref="Language"/></returns>
		[Preserve]
		[JSCallableMethod("Search for language codes that matches text. Max 1000 records",
			tags = "Language",
			returnType = typeof(IEnumerable<Language>))]
		public string SuggestLanguages([SimpleData] string text)
		{
			return JArray.FromObject(_resources.SuggestLanguages(text)).ToString();
		}

		/// <summary>
		/// Get css defining font information for languages used by project
		/// </summary>
		/// <param name="project">project name</param>
		/// <returns>css</returns>
		[Preserve]
		[JSCallableMethod("Get css defining font information for languages used by project",
			tags = "CSS")]
		public string GetProjectLanguagesCSS([SimpleData] string project)
		{
			return _resources.GetProjectLanguagesCSS(project);
		}

		/// <summary>
		/// Get Projects usfm css definitions.
		/// if value specified, will nest each css rule with id of specified name.
		/// </summary>
		/// <param name="jsonProjectAndValue"><see cref="ProjectAndValue"/></param>
		/// <returns>css rules</returns>
		[Preserve]
		[JSCallableMethod("Get Projects usfm css definitions. if value specified, will nest each css rule with id of specified name.",
			tags = "CSS, USFM")]
		public string GetProjectCSS([JSON] string jsonProjectAndValue)
		{
			var request = JObject.Parse(jsonProjectAndValue).ToObject<ProjectAndValue>();
			return _resources.GetProjectsUSFMCSS(request.project, request.value);
		}

		/// <summary>
		/// Convert usfm to html.
		/// type is the view type. (if not defined defaults to 'Basic')
		/// </summary>
		/// <param name="jsonProjectUsfm"><see cref="ProjectUsfm"/> type of basic, unformatted or formatted.</param>
		/// <returns>html</returns>
		[Preserve]
		[JSCallableMethod("Convert usfm to html. type is the view type. (if not defined defaults to 'Basic')",
			argType = typeof(ProjectUsfm))]
		public string UsfmToHtml([JSON] string jsonProjectUsfm)
		{
			var request = JObject.Parse(jsonProjectUsfm).ToObject<ProjectUsfm>();
			// A missing view type defaults to "Basic".
			return _resources.ConvertUsfmToHtml(request.project, request.usfm, request.type ?? "Basic");
		}

		void GetReposAsyncInternal(AsyncResult result, Func<List<RepoInfo>> getRepo)
		{
			// read results
			bool canceled = false;
			// Cancelling completes the result at once with an empty array. The background read
			// keeps running, so the flag is set here for it to see.
			result.Cancel += (string s) =>
			{
				canceled = true;
				result.Success("[]");
			};
			Action read = () =>
			{
				try
				{
					// The fetch runs before the cancel check because it is the slow part. Its
					// result is dropped if the caller cancelled meanwhile or something else
					// already completed the result, so a late answer never replaces the empty
					// array sent on cancel.
					var repos = getRepo();
					if (canceled || result.IsComplete)
						return;
					// A null list from the source is reported as an empty JSON array, so the
					// caller always gets an array on success.
					if (repos == null)
						repos = new List<RepoInfo>();
					var repoString = JArray.FromObject(repos).ToString();
					result.Success(repoString);
				}
				catch (Exception e)
				{
					// Any exception from the fetch or serialization becomes a failed result
					// carrying the message, stack and exception type name, rather than escaping
					// the worker thread.
					result.Fail(e.Message, e.StackTrace, e.GetType().Name);
				}
			};

			// read projects from net in background thread
			Task.Run(() =>
			{
				read();
			});
		}

		/// <summary>
		/// Get array of projects.
		/// Setting activeProject places the activeProject first in the list.
		/// </summary>
		/// <param name="jsonGetProjectsOptions"><see cref="GetProjectsOptions"/></param>
		/// <returns><see cref="Project"/> with activeProject first in the list.</returns>
		[Preserve]
		[JSCallableMethod("Get array of projects. Setting activeProject places the activeProject first in the list.",
			argType = typeof(GetProjectsOptions),
			returnType = typeof(IEnumerable<Project>),
			tags = "Project")]
		public string GetProjects([JSON] string jsonGetProjectsOptions)
		{
			var options = JObject.Parse(jsonGetProjectsOptions).ToObject<GetProjectsOptions>();
			// preventJoin is inverted because the backend parameter has the opposite sense.
			var projects = _resources.GetProjects(options.includeResources, options.includeConsultantNotes, options.includeMarbleResources, !options.preventJoin);

			// set active project first in list.
			if (!string.IsNullOrEmpty(options.activeProject))
				projects = projects.OrderBy(x => x.name != options.activeProject).ThenBy(x => x.name);
			else
				projects = projects.OrderBy(x => x.name);

			// return the results
			return JArray.FromObject(projects).ToString();
		}

		/// <summary>
		/// Get list of repos from source.
		/// param is optional and used to provided extra info for wifi source.
		/// source can be one of ('usb', 'sd', 'wifi', 'internet'). empty string means 'internet'
		/// Return value fields:
		/// newProject: true if project hasn't yet been S/R'ed.
		/// lastSendReceiveDate: User readable string of last Send receive date. will be null if unknown or none.
		/// isModified: True if project needs to be send received.
		/// localOnly: True if the project exists localy but not on the remove repo.
		/// isHidden: True if local user has marked this project to be hidden from them.
		/// </summary>
		/// <param name="jsonDataRequest">JSON encoded <see cref="SendReceiveDataRequest"/></param>
		/// <param name="cancelId">Optional Id representing the background process for this task. used to cancel.</param>
		/// <returns>AsyncResult representing the background process for this task. used to cancel.</returns>
		[Preserve]
		[JSCallableMethod("Get list of repos from source. param is optional and used to provided extra info for wifi source. source can be one of ('usb', 'sd', 'wifi', 'internet'). empty string means 'internet'\nReturn value fields:\nnewProject: true if project hasn't yet been S/R'ed.\nlastSendReceiveDate: User readable string of last Send receive date. will be null if unknown or none.\nisModified: True if project needs to be send received.\nlocalOnly: True if the project exists localy but not on the remove repo.\nisHidden: True if local user has marked this project to be hidden from them.\n",
			argTypes = new Type[] { typeof(SendReceiveDataRequest), typeof(string) },
			returnType = typeof(IEnumerable<RepoInfo>))]
		public AsyncResult GetRepos([JSON] string jsonDataRequest, [CancelID] string cancelId)
		{
			var result = new AsyncResult();
			var request = JObject.Parse(jsonDataRequest).ToObject<SendReceiveDataRequest>();

			// Source names are matched case-insensitively. "internet", the empty string and any
			// unrecognised value all fall through to the internet source.
			switch (request.source.ToLowerInvariant())
			{
				case "usb":
					GetReposAsyncInternal(result, _resources.GetUSBRepos);
					break;

				case "sd":
					GetReposAsyncInternal(result, _resources.GetSDCardRepos);
					break;

				case "wifi":
					// The WiFi fetch polls the result's cancel state and is given a callback that
					// fails the result with the type name "wifiDirectRejectedConnection".
					// JavaScript can use that type name to tell a rejected connection apart from
					// other errors.
					GetReposAsyncInternal(result, () => _resources.GetWiFiRepos(request.param, () => result.Canceled, () => result.Fail("The Wifi S/R request was rejected.", null, "wifiDirectRejectedConnection")));
					break;

				case "internet":
				case "":
				default:
					GetReposAsyncInternal(result, _resources.GetInternetRepos);
					break;
			}
			return result;
		}

		/// <summary>
		/// Return books for the specified project,
		/// if readonlyLockState is provided and enabled, then GetBooks will obey any set restrictions.
		/// </summary>
		/// <param name="project">The name of the project to restrict.</param>
		/// <returns><see cref="BookInfo"/> for all books in project.</returns>
		[Preserve]
		[JSCallableMethod("Return books for the specified project, if readonlyLockState is provided and enabled, then GetBooks will obey any set restrictions.",
			returnType = typeof(IEnumerable<BookInfo>))]
		public string GetBooks([SimpleData] string project)
		{
			// The current read-only lock state is passed so that the book list follows its
			// restrictions.
			return JArray.FromObject(_resources.GetBooks(project, _app.ReadOnlyLockState)).ToString();
		}

		/// <summary>
		/// invalidate the book cache. Call after adding new books to a project
		/// </summary>
		/// <param name="project">The name of the project to clear cache for.</param>
		[Preserve]
		[JSCallableMethod("invalidate the book cache. Call after adding new books to a project")]
		public void ClearBookCache([SimpleData] string project)
		{
			_resources.ClearBookCache(project);
		}

		/// <summary>
		/// Return list of avaliable source language tools dictionaries.
		/// </summary>
		/// <returns><see cref="Project"/></returns>
		[Preserve]
		[JSCallableMethod("Return list of avaliable source language tools dictionaries.",
			returnType = typeof(IEnumerable<Project>),
			tags = "SLT")]
		public string GetSLTDictionariesList()
		{
			return JArray.FromObject(_resources.GetSLTDictionaries()).ToString();
		}

		/// <summary>
		/// Get list of installable resources from source.
		/// Source can be either 'dbl' or 'local'
		/// </summary>
		/// <param name="source"></param>
		/// <param name="cancelId"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Get list of installable resources from source. Source can be either 'dbl' or 'local'",
			argTypes = new[] { typeof(string), typeof(string) },
			returnType = typeof(IEnumerable<ResourceInfo>))]
		public AsyncResult GetResourcesList([SimpleData] string source, [CancelID] string cancelId)
		{
			// return result to js.
			var result = new AsyncResult();
			// Cancelling completes the result at once with an empty array; the read is not
			// stopped.
			result.Cancel += (string s) =>
			{
				result.Success("[]");
			};

			// read results
			Action read = () =>
			{
				// DBL is the default source; only the exact lowercase string "local" selects local
				// resources.
				Action<Action<List<ResourceInfo>>> getResources = _resources.GetDBLResources;
				if (source == "local")
					getResources = _resources.GetLocalResources;

				// The list comes back through a callback, which may arrive after a cancel has
				// already completed the result with "[]". In that case the late list is dropped.
				getResources((List<ResourceInfo> resources) =>
				{
					if (!result.IsComplete)
						result.Success((resources == null) ? "[]" : JArray.FromObject(resources).ToString());
				});
			};

			// read projects from net in background thread
			Task.Run(() =>
			{
				// The try surrounds the whole read so that an exception thrown before the callback
				// fires fails the result instead of being lost on the pool thread.
				try
				{
					read();
				}
				catch (Exception e)
				{
					result.Fail(e.Message, e.StackTrace, e.GetType().Name);
				}
			});
			return result;
		}

		/// <summary>
		/// Get List of avaliable localization languages.
		/// </summary>
		/// <returns>A list of localizations and the languages they support.<see cref="LocLanguageInfo"/></returns>
		[Preserve]
		[JSCallableMethod("Get List of avaliable localization languages.",
			returnType = typeof(IEnumerable<LocLanguageInfo>))]
		public string GetLocalizationLanguagesList()
		{
			// Built on the first call and reused afterwards. Every later call returns the same
			// string, even if the backend list changes.
			if (_localizationCache == null)
			{
				var localizations = _resources.GetLocalizationLanguages();
				_localizationCache = JArray.FromObject(localizations).ToString();
			}
			return _localizationCache; // Localization list does not change between runs, so calculate once and cache.
		}

		/// <summary>
		/// Null until GetLocalizationLanguagesList first runs.
		/// </summary>
		private string _localizationCache = null; // Localization list does not change between runs, so calculate once and cache.

		/// <summary>
		/// Get list of all valid note/comment tags
		/// </summary>
		/// <returns><see cref="LocLanguageInfo"/></returns>
		[Preserve]
		[JSCallableMethod("Get list of all valid note/comment tags", tags = "Notes")]
		public string GetAllNoteTagIcons([SimpleData] string project)
		{
			return JArray.FromObject(_resources.GetAllNoteTagIcons(project)).ToString();
		}

		/// <summary>
		/// Get Comment/Notes tags for the specified projects.
		/// </summary>
		/// <param name="jsonProjectTagsDataRequest"><see cref="ProjectTagsDataRequest"/></param>
		/// <returns><see cref="TagInfoJS"/></returns>
		[Preserve]
		[JSCallableMethod("Get Comment/Notes tags for the specified projects.",
			argType = typeof(ProjectTagsDataRequest),
			returnType = typeof(IEnumerable<TagInfoJS>),
			tags = "Notes")]
		public string GetProjectTagsList([JSON] string jsonProjectTagsDataRequest)
		{
			var request = JObject.Parse(jsonProjectTagsDataRequest).ToObject<ProjectTagsDataRequest>();
			return JArray.FromObject(_resources.GetProjectTags(request.projects, request.includeConflict, request.includeSpelling, request.includeBiblicalTerm)).ToString();
		}

		/// <summary>
		/// Save changes to a project tags. Please note new tags should have an id of 0.
		/// </summary>
		/// <param name="project">project name with tags to change.</param>
		/// <param name="jsonTagInfoJS">Array of tags you want to change in this project.</param>
		[Preserve]
		[JSCallableMethod("Save changes to a project tags. Please note new tags should have an id of 0.",
			argTypes = new Type[] { typeof(string), typeof(TagInfoJS) })]
		public void SaveProjectTags([SimpleData] string project, [JSON] string jsonTagInfoJS)
		{
			// The payload must be a JSON array, or JArray.Parse throws.
			var tags = JArray.Parse(jsonTagInfoJS).ToObject<List<TagInfoJS>>();
			_resources.SetProjectTags(project, tags);
		}

		/// <summary>
		/// Get Notes for specified projects.
		/// </summary>
		/// <param name="jsonNotesDataRequest"><see cref="NotesDataRequest"/></param>
		/// <returns><see cref="CommentsJS"/></returns>
		[Preserve]
		[JSCallableMethod("Get Notes for specified projects.",
			argType = typeof(NotesDataRequest),
			returnType = typeof(IEnumerable<CommentsJS>),
			tags = "Notes")]
		public string GetNotesList([JSON] string jsonNotesDataRequest)
		{
			var request = JObject.Parse(jsonNotesDataRequest).ToObject<NotesDataRequest>();
			var projects = request.projects;

			// A missing or empty project list throws rather than returning an empty result.
			if (projects == null || !projects.Any())
				throw new Exception("pane does not have an open project and json param hasn't set projects");

			// Defaults for fields left out of the request: all notes, all tags, no text filter,
			// and the current chapter.
			var filter = request.filter ?? "AllNotes";
			var filterTags = request.tagFilter ?? "AllTags";
			var filterText = request.textFilter ?? "";
			var filterLocation = request.locationFilter ?? "CurrentChapter";

			return _resources.GetComments(projects, request.book, request.chapter, request.verse, filter, filterLocation, filterTags, filterText);
		}

		/// <summary>
		/// Get Biblical Terms for specified project.
		/// </summary>
		/// <param name="jsonBiblicalTermsDataRequest"><see cref="BiblicalTermsDataRequest"/></param>
		/// <returns><see cref="Term"/></returns>
		[Preserve]
		[JSCallableMethod("Get Biblical Terms for specified project.",
			argType = typeof(BiblicalTermsDataRequest),
			returnType = typeof(IEnumerable<Term>),
			tags = "BiblicalTerms")]
		public string GetBiblicalTerms([JSON] string jsonBiblicalTermsDataRequest)
		{
			var request = JObject.Parse(jsonBiblicalTermsDataRequest).ToObject<BiblicalTermsDataRequest>();
			if (string.IsNullOrEmpty(request.scrTextName))
				throw new Exception("json param hasn't set scrTextName");
			// The terms cache for the project is initialized before the query, with a listener
			// that forwards later project changes to the UI.
			_resources.InitializeBiblicalTermsCache(request.scrTextName, ProjectChangeListener);
			return _resources.GetBiblicalTerms(request, request.book, request.chapter, request.verse);
		}

		/// <summary>
		/// Get Occurrences for a specified term id.
		/// </summary>
		/// <param name="jsonTermOccurrence"><see cref="TermOccurrence"/></param>
		/// <returns><see cref="TermRenderings"/></returns>
		[Preserve]
		[JSCallableMethod("Get Occurrences for a specified term id.",
			argType = typeof(TermOccurrence),
			returnType = typeof(TermRenderings),
			tags = "BiblicalTerms")]
		public string GetTermOccurrencesList([JSON] string jsonTermOccurrence)
		{
			var request = JObject.Parse(jsonTermOccurrence).ToObject<TermOccurrence>();
			if (string.IsNullOrEmpty(request.scrTextName))
				throw new Exception("json param hasn't set scrTextName");

			return _resources.GetBiblicalTermOccurrences(request, request.book, request.chapter, request.verse);
		}

		/// <summary>
		/// Get a Term's notes.
		/// </summary>
		/// <param name="jsonTermOccurrence"><see cref="TermOccurrence"/></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Get a Term's notes.",
			argType = typeof(TermOccurrence),
			tags = "BiblicalTerms")]
		public string GetTermNotes([JSON] string jsonTermOccurrence)
		{
			var request = JObject.Parse(jsonTermOccurrence).ToObject<TermOccurrence>();
			if (string.IsNullOrEmpty(request.scrTextName))
				throw new Exception("json param hasn't set scrTextName");

			return _resources.GetBiblicalTermNotes(request);
		}

		/// <summary>
		/// Get a Term's description. (returns an JSON array of lines)
		/// </summary>
		/// <param name="jsonTermOccurrence"><see cref="TermOccurrence"/></param>
		/// <returns>Json encoded array of lines as strings.</returns>
		[Preserve]
		[JSCallableMethod("Get a Term's description. (returns an JSON array of lines)", argType = typeof(TermOccurrence), tags = "BiblicalTerms", returnType = typeof(string[]))]
		public string GetTermDescription([JSON] string jsonTermOccurrence)
		{
			var request = JObject.Parse(jsonTermOccurrence).ToObject<TermOccurrence>();
			if (string.IsNullOrEmpty(request.scrTextName))
				throw new Exception("json param hasn't set scrTextName");
			// A null description becomes an empty string, so the caller always gets an array.
			// Example: "a\nb" gives ["a","b"] and null gives [""].
			var description = _resources.GetBiblicalTermDescription(request);
			if (description == null)
				description = "";
			return JArray.FromObject(description.Split('\n')).ToString();
		}

		/// <summary>
		/// Informs the UI layer that a project changed due to an action.
		/// </summary>
		/// <param name="project">The name of the project that changed</param>
		/// <param name="writeScope"></param>
		private void ProjectChangeListener(string project, string writeScope)
		{
			_projectChangedNotifier.EmitProjectChanged(project, writeScope);
		}

		/// <summary>
		/// Update renderings and description for a specified term.
		/// </summary>
		/// <param name="jsonUpdateTerm"></param>
		[Preserve]
		[JSCallableMethod("Update renderings and description for a specified term.",
			argType = typeof(UpdateTerm),
			tags = "BiblicalTerms, Renderings")]
		public void UpdateTerm([JSON] string jsonUpdateTerm)
		{
			var request = JObject.Parse(jsonUpdateTerm).ToObject<UpdateTerm>();
			_resources.UpdateBiblicalTerm(request);
		}

		/// <summary>
		/// Update the denied/missing status of the occurrence.
		/// </summary>
		/// <param name="jsonUpdateTermOccurrence"></param>
		[Preserve]
		[JSCallableMethod("Update the denied/missing status of the occurrence.",
			argType = typeof(UpdateTermOccurrence),
			tags = "BiblicalTerms")]
		public void UpdateTermOccurrence([JSON] string jsonUpdateTermOccurrence)
		{
			var request = JObject.Parse(jsonUpdateTermOccurrence).ToObject<UpdateTermOccurrence>();
			_resources.UpdateBiblicalTermOccurrence(request);
		}

		/// <summary>
		/// Return verse words and existing glosses for the Interlinearizer.
		/// </summary>
		/// <param name="jsonInterlinearVerseDataRequest"><see cref="InterlinearVerseDataRequest"/></param>
		/// <returns>Interlinear verse data <see cref="InterlinearVerseData"/></returns>
		[Preserve]
		[JSCallableMethod("Return verse words and existing glosses for the Interlinearizer.",
			argType = typeof(InterlinearVerseDataRequest),
			returnType = typeof(InterlinearVerseData),
			tags = "Interlinear, Lexicon")]
		public string GetInterlinearVerseWords([JSON] string jsonInterlinearVerseDataRequest)
		{
			var request = JObject.Parse(jsonInterlinearVerseDataRequest).ToObject<InterlinearVerseDataRequest>();
			var result = _resources.GetInterlinearVerseWords(request.project, request.book, request.chapter, request.verse, request.glossLanguage);
			// Null verse data gives null rather than an empty object.
			return (result == null) ? null : JObject.FromObject(result).ToString();
		}

		/// <summary>
		/// Return glossary for requested project and glossary language
		/// </summary>
		/// <param name="jsonGlossaryEntriesRequest"><see cref="GlossaryEntriesRequest"/></param>
		/// <returns><see cref="GlossaryEntry"/></returns>
		[Preserve]
		[JSCallableMethod("Return glossary for requested project and glossary language",
			argType = typeof(GlossaryEntriesRequest),
			returnType = typeof(IEnumerable<GlossaryEntry>),
			tags = "Interlinear, Lexicon")]
		public string GetGlossaryEntries([JSON] string jsonGlossaryEntriesRequest)
		{
			var request = JObject.Parse(jsonGlossaryEntriesRequest).ToObject<GlossaryEntriesRequest>();
			var result = _resources.GetGlossaryEntries(request.project, request.glossLanguage);
			// A null glossary gives null rather than an empty array.
			return (result == null) ? null : JArray.FromObject(result).ToString();
		}

		/// <summary>
		/// Save updates to an existing glossary entry
		/// </summary>
		/// <param name="jsonGlossEntrySpec"><see cref="GlossaryEntrySpec"/></param>
		[Preserve]
		[JSCallableMethod("Save updates to an existing glossary entry", argType = typeof(GlossaryEntrySpec), tags = "Interlinear, Lexicon")]
		public void UpdateGlossaryEntry([JSON] string jsonGlossEntrySpec)
		{
			var request = JObject.Parse(jsonGlossEntrySpec).ToObject<GlossaryEntrySpec>();
			_resources.UpdateGlossaryEntry(request.project, request.glossLanguage, request.form, request.oldGloss, request.type, request.updatedGloss);
		}

		/// <summary>
		/// Return lexicon entries for a requested word or phrase
		/// </summary>
		/// <param name="jsonLexiconEntriesRequest"><see cref="LexiconEntriesRequest"/></param>
		/// <returns><see cref="LexiconEntry"/></returns>
		[Preserve]
		[JSCallableMethod("Return lexicon entries for a requested word or phrase",
			argType = typeof(LexiconEntriesRequest),
			returnType = typeof(IEnumerable<string>),
			tags = "Interlinear, Lexicon")]
		public string GetLexiconEntries([JSON] string jsonLexiconEntriesRequest)
		{
			var request = JObject.Parse(jsonLexiconEntriesRequest).ToObject<LexiconEntriesRequest>();
			var result = _resources.GetLexiconEntries(request.project, request.glossLanguage, request.word, request.lexemeType);
			// Null entries give null rather than an empty array.
			return (result == null) ? null : JArray.FromObject(result).ToString();
		}

		/// <summary>
		/// Remove a gloss from a specified lexeme
		/// </summary>
		/// <param name="jsonLexiconEntry"><see cref="LexiconEntry"/></param>
		[Preserve]
		[JSCallableMethod("Remove a gloss from a specified lexeme",
			argType = typeof(LexiconEntry),
			tags = "Interlinear, Lexicon")]
		public void RemoveLexiconEntry([JSON] string jsonLexiconEntry)
		{
			var request = JObject.Parse(jsonLexiconEntry).ToObject<LexiconEntry>();
			_resources.RemoveLexiconEntry(request.project, request.glossLanguage, request.word, request.lexemeType, request.gloss);
		}

		/// <summary>
		/// Modify the Interlinear Verse Data for a specified verse.
		/// </summary>
		/// <param name="jsonInterlinearVerseData"></param>
		[Preserve]
		[JSCallableMethod("Modify the Interlinear Verse Data for a specified verse.",
			argType = typeof(InterlinearVerseDataUpdate),
			tags = "Interlinear")]
		public void UpdateInterlinearVerseWords([JSON] string jsonInterlinearVerseData)
		{
			var request = JObject.Parse(jsonInterlinearVerseData).ToObject<InterlinearVerseDataUpdate>();
			_resources.SetInterlinearVerseWords(request.project, request.book, request.chapter, request.verse, request.glossLanguage, request.verseData);
		}

		#region Interlinear Helpers
		/// <summary>
		/// Compute Hash for specified verse.
		/// Can be compared with hash stored in interlinear data to see if the verse has changed since last approval.
		/// </summary>
		/// <param name="jsonProjectBookChapterVerse"><see cref="ProjectBookChapterVerse"/></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Compute Hash for specified verse. Can be compared with hash stored in interlinear data to see if the verse has changed since last approval.",
			argType = typeof(ProjectBookChapterVerse),
			tags = "Interlinear")]
		public string ComputeHash([JSON] string jsonProjectBookChapterVerse)
		{
			var request = JObject.Parse(jsonProjectBookChapterVerse).ToObject<ProjectBookChapterVerse>();
			return _resources.ComputeHash(request.project, request.book, request.chapter, request.verse);
		}

		/// <summary>
		/// Validate interlinear word parse.
		/// </summary>
		/// <param name="jsonProjectText"><see cref="ProjectValue"/></param>
		/// <returns>Returns error message if validate fails.</returns>
		[Preserve]
		[JSCallableMethod("Validate interlinear word parse.",
			argType = typeof(ProjectValue),
			returnType = typeof(string),
			returns = "Returns error message if validate fails.",
			tags = "Interlinear")]
		public string ValidateAnalysis([JSON] string jsonProjectText)
		{
			var request = JObject.Parse(jsonProjectText).ToObject<ProjectValue>();
			return _resources.ValidateAnalysis(request.project, request.value);
		}

		/// <summary>
		/// Parse a word analysis.
		/// Returned collection gloss fields will be null.
		/// </summary>
		/// <param name="jsonProjectAndWordAnalysis"><see cref="ProjectValue"/></param>
		/// <returns><see cref="PTLite.jsonInterops.Interlinearizer.Lexeme"/></returns>
		[Preserve]
		[JSCallableMethod("Parse a word analysis. Returned collection gloss fields will be null.",
			argType = typeof(ProjectValue),
			returnType = typeof(IEnumerable<Lexeme>),
			tags = "Interlinear")]
		public string ParseAnalysis([JSON] string jsonProjectAndWordAnalysis)
		{
			var request = JObject.Parse(jsonProjectAndWordAnalysis).ToObject<ProjectValue>();
			return JArray.FromObject(_resources.ParseAnalysis(request.project, request.value)).ToString();
		}

		/// <summary>
		/// Add analysis for a word.
		/// </summary>
		/// <param name="jsonWordAnalysis"><see cref="WordAnalysis"/></param>
		[Preserve]
		[JSCallableMethod("Add analysis for a word.",
			argType = typeof(WordAnalysis),
			tags = "Interlinear")]
		public void AddWordAnalysis([JSON] string jsonWordAnalysis)
		{
			var request = JObject.Parse(jsonWordAnalysis).ToObject<WordAnalysis>();
			_resources.AddWordAnalysis(request.project, request.word, request.analysis);
		}

		/// <summary>
		/// Gets all entered word analyses.
		/// </summary>
		/// <param name="jsonProjectAndWord"><see cref="ProjectAndWord"/></param>
		/// <returns>Colletion of analusis.</returns>
		[Preserve]
		[JSCallableMethod("Gets all entered word analyses. ",
			argType = typeof(ProjectAndWord),
			returnType = typeof(IEnumerable<string>),
			tags = "Interlinear")]
		public string GetAllWordAnalyses([JSON] string jsonProjectAndWord)
		{
			var request = JObject.Parse(jsonProjectAndWord).ToObject<ProjectAndWord>();
			return JArray.FromObject(_resources.GetAllWordAnalyses(request.project, request.word)).ToString();
		}

		/// <summary>
		/// Removes an analysis for a word.
		/// </summary>
		/// <param name="jsonWordAnalysis"><see cref="ProjectAndWord"/></param>
		/// <returns>Remaining analysis for word.</returns>
		[Preserve]
		[JSCallableMethod("Removes an analysis for a word. ",
			argType = typeof(ProjectAndWord),
			returnType = typeof(IEnumerable<string>),
			tags = "Interlinear")]
		public void DeleteWordAnalysis([JSON] string jsonWordAnalysis)
		{
			var request = JObject.Parse(jsonWordAnalysis).ToObject<WordAnalysis>();
			_resources.DeleteWordAnalysis(request.project, request.word, request.analysis);
		}

		/// <summary>
		/// Gets or guesses a word's analysis.
		/// If a word has multiple entered analyses then analysis field will be used to match.
		/// Otherwise last entered one will be returned.
		/// </summary>
		/// <param name="jsonwordWithAnalysisLexemes"><see cref="WordWithAnalysisLexemes"/></param>
		/// <returns>Matching analysis.</returns>
		[Preserve]
		[JSCallableMethod("Gets or guesses a word's analysis. If a word has multiple entered analyses then analysis field will be used to match. Otherwise last entered one will be returned.",
			argType = typeof(WordWithAnalysisLexemes),
			tags = "Interlinear")]
		public string GetWordAnalysis([JSON] string jsonwordWithAnalysisLexemes)
		{
			var request = JObject.Parse(jsonwordWithAnalysisLexemes).ToObject<WordWithAnalysisLexemes>();
			return _resources.GetWordAnalyses(request.project, request.word, request.analysis, request.allowGuess);
		}

		/// <summary>
		/// Find next Unapproved Interlinear Verse.
		/// </summary>
		/// <param name="jsonInterlinearVerseDataRequest"><see cref="InterlinearVerseDataRequest"/></param>
		/// <returns><see cref="ProjectBookChapterVerse"/></returns>
		[Preserve]
		[JSCallableMethod("Find next Unapproved Interlinear Verse.",
			argType = typeof(InterlinearVerseDataRequest),
			returnType = typeof(ProjectBookChapterVerse),
			tags = "Interlinear")]
		public string FindNextUnapprovedVerse([JSON] string jsonInterlinearVerseDataRequest)
		{
			var request = JObject.Parse(jsonInterlinearVerseDataRequest).ToObject<InterlinearVerseDataRequest>();
			var result = _resources.FindNextUnapprovedVerse(request.project, request.book, request.chapter, request.verse, request.glossLanguage);
			// The result is serialized without a null check, unlike the other lookups here.
			return JObject.FromObject(result).ToString();
		}
		#endregion

		/// <summary>
		/// Returns true if specified project is an Enhanced/Marble Resource.
		/// </summary>
		/// <param name="project">project name to check.</param>
		/// <returns>true if project is an Enhanced/Marble Resource.</returns>
		[Preserve]
		[JSCallableMethod("Returns true if specified project is an Enhanced/Marble Resource.", tags = "Marble")]
		public bool IsEnhancedResource([SimpleData] string project)
		{
			return _resources.IsEnhancedResource(project);
		}

		/// <summary>
		/// Returns true if specified project only contains notes.
		/// </summary>
		/// <param name="project">project name to check.</param>
		/// <returns>true if project only contains notes.</returns>
		[Preserve]
		[JSCallableMethod("Returns true if specified project only contains notes.", tags = "Notes")]
		public bool IsNoteOnlyProject([SimpleData] string project)
		{
			return _resources.IsNoteOnlyProject(project);
		}

		/// <summary>
		/// Persist comment changes referenced as comments or by annotation ids.
		/// </summary>
		/// <param name="pane">This pane will be ignored during UI update.</param>
		/// <param name="action"></param>
		/// <param name="jsonCommentsJS">Change to notes. <see cref="CommentsJS"/></param>
		/// <returns>true if comment was resolved.</returns>
		[Preserve]
		[JSCallableMethod("Persist comment changes referenced as comments or by annotation ids.",
			argTypes = new[] { typeof(string), typeof(string), typeof(CommentsJS) },
			tags = "Notes")]
		public bool UpdateComment([Pane] string pane, [SimpleData] string action, [JSON] string jsonCommentsJS)
		{
			// Bracketing the update with BeginSave/EndSave lets the notifier leave out the calling
			// pane when it reports this change. EndSave sits in finally so the bracket is closed
			// even when parsing or saving throws.
			_projectChangedNotifier.BeginSave(pane);
			try
			{
				// The non-short-circuit | makes the backend update run in every case. The returned
				// flag is then true whenever the action is "resolve", whatever the backend
				// reported.
				bool resolve = action == "resolve";
				var request = JObject.Parse(jsonCommentsJS).ToObject<CommentsJS>();
				// The reviewer's name is passed only while the read-only lock is enabled;
				// otherwise an empty string is passed.
				var resolved = _resources.UpdateComment(request.scrTextName, request, _app.ReadOnlyLockState.enabled ? _app.ReadOnlyLockState.reviewersName : string.Empty) | resolve;

				// Raised inside the save bracket so the pane that made the edit is excluded from
				// the change it caused.
				_projectChangedNotifier.EmitProjectChanged(request.scrTextName);
				return resolved;
			}
			finally
			{
				_projectChangedNotifier.EndSave();
			}
		}

		/// <summary>
		/// Return footnote as JSON with USFM in data field and USX in usx field.
		/// </summary>
		/// <param name="jsonFootnoteHtml"><see cref="FootnoteHtml"/> specify html of footnote</param>
		/// <returns><see cref="FootnoteJS"/> description of footnote given the html description.</returns>
		[Preserve]
		[JSCallableMethod("Return footnote as JSON with USFM in data field and USX in usx field.",
			argType = typeof(FootnoteHtml),
			returnType = typeof(FootnoteJS),
			tags = "Footnotes")]
		public string GetFootnote([JSON] string jsonFootnoteHtml)
		{
			// The footnote is read back from the html together with its verse and id, and
			// annotations are included only on request.
			var request = JObject.Parse(jsonFootnoteHtml).ToObject<FootnoteHtml>();
			return _resources.GetFootnote(request.project, request.book, request.chapter, request.verse, request.id, request.html, request.includeAnnotations);
		}

		/// <summary>
		/// Convert usfm to usx (xml) string.
		/// type field is view type.
		/// </summary>
		/// <param name="jsonProjectUsfm"><see cref="ProjectUsfm"/></param>
		/// <returns><see cref="ProjectUsfm"/></returns>
		[Preserve]
		[JSCallableMethod("Convert usfm to usx (xml) string. type field is view type.",
			argType = typeof(ProjectUsfm),
			tags = "USFM, USX")]
		public string UsfmToUsx([JSON] string jsonProjectUsfm)
		{
			var options = JObject.Parse(jsonProjectUsfm).ToObject<ProjectUsfm>();
			// A request with no project returns null without converting anything.
			if (string.IsNullOrEmpty(options.project))
				return null;
			// work out the view type from the includeAnnotations flag if one isn't given.
			var viewType = options.type ?? (options.includeAnnotations ? "FormattedNotes" : "Basic");
			// return the converted usfm
			return _resources.ConvertUsfmToUsx(options.project, options.usfm, viewType, options.book, options.includeAnnotations);
		}

		/// <summary>
		/// Updates footnote in the html, from footnote data returned by the HTML footnote editor.
		/// </summary>
		/// <param name="jsonFootnoteJS"></param>
		[Preserve]
		[JSCallableMethod("Updates footnote in the html, from footnote data returned by the HTML footnote editor.",
			argType = typeof(FootnoteJS),
			tags = "Footnotes")]
		public void UpdateFootnote([JSON] string jsonFootnoteJS)
		{
			var request = JObject.Parse(jsonFootnoteJS).ToObject<FootnoteJS>();
			// The update is delegated with the web view, so the footnote updater can change the
			// page html directly.
			FootnoteUpdater.UpdateFootnote(_resources, _webView, request.project, request);
		}

		/// <summary>
		/// Send a signal to backend that front end is active.
		/// </summary>
		[Preserve]
		[JSCallableMethod("Send a signal to backend that front end is active.",
			tags = "Startup, Handshake Synchronization")]
		public void Ready()
		{
			// Repeat calls do nothing, so the initialization tasks are registered at most once per
			// instance.
			if (IsReady)
				return;

			// block this event until we receive ready, and var-start is done, and we've been rendered once, and setupParatext is done.
			_resources.InitializationManager.AddTask(
				InitTask.Ready,
				ReadyInternal,
				InitTask.StartWebBrowser | InitTask.InitializeScrTextCollection | InitTask.BeforeRender
			);

			// block this event until we receive Finalize, and paratext is setup and initialized (and before render event)
			_resources.InitializationManager.AddTask(
				InitTask.AfterAllParaextSetup,
				AfterAllParatextSetup,
				InitTask.Ready | InitTask.SetupParatext
			);

			// Set only after both tasks are registered, so a call that throws while registering
			// can be retried.
			IsReady = true;
		}

		/// <summary>
		/// Send a signal to backend that front end is ready for interaction.
		/// </summary>
		[Preserve]
		[JSCallableMethod("Send a signal to backend that front end is ready for interaction.",
			tags = "Startup, Handshake Synchronization")]
		public void BeforeRender()
		{
			Action func = () =>
			{
				var localizations = _resources.GetLocalizationJSON();
				var rtl = (_resources.DirectionString == "rtl") ? "true" : "false";
				// Localization must be initialized before window.render() so the first render
				// already uses the current strings and text direction. The locale name is put
				// inside a JavaScript template literal.
				_webView.RunJavascript($"window.loc.initializeLocalization({localizations}, {rtl}, `{_resources.CurrentLocalization}`);");

				// this call to render the dom forces all connected csharp object calls to be setup 
				_webView.RunJavascript("window.render();");

				// Platform-specific script runs last, after the DOM has been rendered; an empty or
				// null value is skipped.
				var js = _resources.PlatformDefaults.PlatformSpecificJavascript;
				if (!string.IsNullOrEmpty(js))
					_webView.RunJavascript(js ?? "");
			};

			// block this event until we receive StartWebBrowser, and we've been initialized, and paratext is still setiup and hasn't been unloaded)
			_resources.InitializationManager.AddTask(
				InitTask.BeforeRender,
				func,
				InitTask.PreSetupParatext
			);
		}

		/// <summary>
		/// S/R specified project. Returns true if this is the first time specified project has been S/R correctly.
		/// </summary>
		/// <param name="jsonSendReceiveRepo">project and repocache<see cref="SendReceiveRepo"/></param>
		/// <returns>true if this is the first time specified project has been S/R correctly.</returns>
		[Preserve]
		[JSCallableMethod("S/R specified project. Returns true if this is the first time specified project has been S/R correctly.",
			argTypes = new[] { typeof(SendReceiveRepo), typeof(string) },
			returnType = typeof(bool),
			tags = "Project")]
		public AsyncResult GetRepo([JSON] string jsonSendReceiveRepo, [CancelID] string cancelId)
		{
			var result = new AsyncResult();
			object progressToken = null;
			bool cancelled = false;
			// The handler asks the backend to cancel through the progress token that the worker
			// thread obtains; the worker's finally block then resets that progress.
			result.Cancel += (string s) =>
			{
				cancelled = true;
				_resources.CancelProgress(progressToken);
			};
			// read it in background thread
			Task.Run(() =>
			{
				bool isSuccessful = false, first = false;
				try
				{
					progressToken = _resources.GetProgressToken();
					var request = JObject.Parse(jsonSendReceiveRepo).ToObject<SendReceiveRepo>();
					// Presence is checked before the fetch because a successful fetch makes the
					// project present. Checking afterwards would always report false.
					first = !_resources.IsPresent(request.scrTextName);
					isSuccessful = _resources.GetRepo(request.scrTextName, request.source);
					// On success the book cache for the project is cleared and the project count
					// is refreshed, so the UI sees the new books and the new number of projects.
					if (isSuccessful)
					{
						_resources.ClearBookCache(request.scrTextName);
						UpdateNumberOfProjectsMeta();
					}
					// Resolves with the string "true" only when the fetch succeeded and the
					// project was not present before; any other outcome resolves with "false".
					result.Success(isSuccessful && first ? "true" : "false");
				}
				catch (Exception e)
				{
					result.Fail(e.Message, e.StackTrace, e.GetType().Name);
				}
				finally
				{
					// Progress is reset only when a cancel was requested during the fetch.
					if (cancelled)
					{
						_resources.ResetProgress(progressToken);
					}
				}
			});
			return result;
		}

		/// <summary>
		/// After a series of GetRepo calls, EndGetRepos should be called to allow any source specfic cleanup.
		/// </summary>
		[Preserve]
		[JSCallableMethod("After a series of GetRepo calls, EndGetRepos should be called to allow any source specfic cleanup.")]
		public void EndGetRepos()
		{
			_resources.EndGetRepos();
		}

		/// <summary>
		/// Install specified resource.
		/// </summary>
		/// <param name="jsonInstallResource"><see cref="InstallResource"/></param>
		/// <returns>true if this the first time resource has been installed.</returns>
		[Preserve]
		[JSCallableMethod("Install specified resource.",
			argType = typeof(InstallResource))]
		public bool InstallResource([JSON] string jsonInstallResource)
		{
			var request = JObject.Parse(jsonInstallResource).ToObject<InstallResource>();
			// Checked before installing for the same reason as in GetRepo: after a successful
			// install the resource is always present.
			var first = !_resources.IsPresent(request.project);

			// fromDBL chooses between the DBL installer and the local installer; both report
			// success as a bool.
			var isSuccessful = request.fromDBL ? _resources.InstallResource(request.project) : _resources.InstallLocalResource(request.project);
			if (isSuccessful)
				UpdateNumberOfProjectsMeta();
			return isSuccessful && first;
		}

		/// <summary>
		/// Get the path or url for the folder containing html resources (eg. icons)
		/// </summary>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Get the path or url for the folder containing html resources (eg. icons)")]
		public string GetHtmlPath()
		{
			return _resources.GetHtmlPath();
		}

		/// <summary>
		/// Remove Project from device.
		/// </summary>
		/// <param name="project">project name to remove.</param>
		[Preserve]
		[JSCallableMethod("Remove Project from device.",
			tags = "Project")]
		public void DeleteProject([SimpleData] string project)
		{
			_resources.DeleteProject(project);
			try
			{
				// A failure while refreshing the project count is swallowed, so the deletion
				// itself is not reported as failed because of it.
				UpdateNumberOfProjectsMeta();
			}
			catch { }
		}

		/// <summary>
		/// Get Project Shortname from project ID.
		/// </summary>
		/// <param name="project"></param>
		/// <returns>shortname for project specified.</returns>
		[Preserve]
		[JSCallableMethod("Get Project Shortname from project ID.")]
		public string GetProjectShortName([SimpleData] string project)
		{
			return _resources.GetFullName(project);
		}

		/// <summary>
		/// Locally persist some state associated with a project
		/// </summary>
		/// <param name="jsonProjectViewState"></param>
		[Preserve]
		[JSCallableMethod("Locally persist some state associated with a project",
			argType = typeof(ProjectViewState),
			tags = "Project")]
		public void SetLocalState([JSON] string jsonProjectViewState)
		{
			var projectViewState = JObject.Parse(jsonProjectViewState).ToObject<ProjectViewState>();
			// Read-modify-write: the whole persisted state is loaded, one key is changed and the
			// state is written back. Other keys and settings in it are kept.
			var state = _resources.GetDeviceOnlyPersistedScrTextState(projectViewState.project, projectViewState.type.ToViewType());
			state.values[projectViewState.key] = projectViewState.value;
			_resources.SetDeviceOnlyPersistedScrTextState(projectViewState.project, projectViewState.type.ToViewType(), state);
		}

		/// <summary>
		/// Read Locally persist some state associated with a project and return value
		/// </summary>
		/// <param name="jsonProjectViewState"></param>
		[Preserve]
		[JSCallableMethod("Read Locally persist some state associated with a project and return value",
			argType = typeof(ProjectViewState),
			tags = "Project")]
		public string GetLocalState([JSON] string jsonProjectViewState)
		{
			var projectViewState = JObject.Parse(jsonProjectViewState).ToObject<ProjectViewState>();
			// A missing key returns null.
			if (_resources.GetDeviceOnlyPersistedScrTextState(projectViewState.project, projectViewState.type.ToViewType()).values.TryGetValue(projectViewState.key, out var value))
				return value;
			return null;
		}
		/// <summary>
		/// Returns a real number as a string.
		/// </summary>
		/// <param name="jsonProjectAndView"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Returns a real number as a string.",
			argType = typeof(ProjectAndView))]
		public string GetProjectZoomLevel([JSON] string jsonProjectAndView)
		{
			var projectAndView = JObject.Parse(jsonProjectAndView).ToObject<ProjectAndView>();
			var persistedState = _resources.GetDeviceOnlyPersistedScrTextState(projectAndView.project, projectAndView.type.ToViewType());
			// Falls back to 1 when there is no persisted state or the stored level is zero or
			// negative. Invariant culture keeps the decimal point, so 1.5 is sent as "1.5" on
			// every device locale.
			return (persistedState != null && persistedState.zoomLevel > 0 ? persistedState.zoomLevel : 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Save device zoom level on a specific project
		/// </summary>
		/// <param name="jsonProjectAndView"><see cref="ProjectAndViewWithZoomValue"/></param>
		[Preserve]
		[JSCallableMethod("Save device zoom level on a specific project", argType = typeof(ProjectAndViewWithZoomValue), tags = "Project, Zoom")]
		public void SetProjectZoomLevel([JSON] string jsonProjectAndView)
		{
			var projectAndView = JObject.Parse(jsonProjectAndView).ToObject<ProjectAndViewWithZoomValue>();
			// Same read-modify-write as SetLocalState; only the zoom level changes.
			var state = _resources.GetDeviceOnlyPersistedScrTextState(projectAndView.project, projectAndView.type.ToViewType());
			state.zoomLevel = projectAndView.zoom;
			_resources.SetDeviceOnlyPersistedScrTextState(projectAndView.project, projectAndView.type.ToViewType(), state);
		}

		/// <summary>
		/// Get last associated interlinear model (this device only).
		/// </summary>
		/// <param name="jsonProjectAndView"><see cref="ProjectAndView"/></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Get last associated interlinear model (this device only).", argType = typeof(ProjectAndView), tags = "Interlinear")]
		public string GetProjectDefaultInterlinear([JSON] string jsonProjectAndView)
		{
			var projectAndView = JObject.Parse(jsonProjectAndView).ToObject<ProjectAndView>();
			// Returns null when there is no persisted state.
			return _resources.GetDeviceOnlyPersistedScrTextState(projectAndView.project, projectAndView.type.ToViewType())?.defaultInterlinearModel;
		}

		/// <summary>
		/// Save the default interlinear model for this project (this device only).
		/// </summary>
		/// <param name="jsonProjectAndView"><see cref="ProjectAndViewWithDefaultInterlinear"/></param>
		[Preserve]
		[JSCallableMethod("Save the default interlinear model for this project (this device only).", argType = typeof(ProjectAndViewWithDefaultInterlinear), tags = "Interlinear")]
		public void SetProjectDefaultInterlinear([JSON] string jsonProjectAndView)
		{
			var projectAndView = JObject.Parse(jsonProjectAndView).ToObject<ProjectAndViewWithDefaultInterlinear>();
			// Same read-modify-write pattern; only the default interlinear model changes.
			var state = _resources.GetDeviceOnlyPersistedScrTextState(projectAndView.project, projectAndView.type.ToViewType());
			state.defaultInterlinearModel = projectAndView.defaultInterlinear;
			_resources.SetDeviceOnlyPersistedScrTextState(projectAndView.project, projectAndView.type.ToViewType(), state);
		}

		/// <summary>
		/// Is autocorrect enabled for this project?'.
		/// </summary>
		/// <param name="jsonProjectAndView"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Is autocorrect enabled for this project?'.", argType = typeof(ProjectAndView))]
		public bool GetProjectAutoCorrectEnabled([JSON] string jsonProjectAndView)
		{
			var projectAndView = JObject.Parse(jsonProjectAndView).ToObject<ProjectAndView>();
			// With no persisted state, autocorrect is reported as off.
			return _resources.GetDeviceOnlyPersistedScrTextState(projectAndView.project, projectAndView.type.ToViewType())?.autoCorrectEnabled ?? false;
		}

		/// <summary>
		/// Save device AutoCorrect enabled/disabled
		/// </summary>
		/// <param name="jsonProjectAndView"></param>
		[Preserve]
		[JSCallableMethod("Save device AutoCorrect enabled/disabled", argType = typeof(ProjectAndViewWithAutoCorrectEnabled), tags = "Project Setting")]
		public void SetProjectAutoCorrectEnabled([JSON] string jsonProjectAndView)
		{
			var projectAndView = JObject.Parse(jsonProjectAndView).ToObject<ProjectAndViewWithAutoCorrectEnabled>();
			// Same read-modify-write pattern; only the autocorrect flag changes.
			var state = _resources.GetDeviceOnlyPersistedScrTextState(projectAndView.project, projectAndView.type.ToViewType());
			state.autoCorrectEnabled = projectAndView.autoCorrectEnabled;
			_resources.SetDeviceOnlyPersistedScrTextState(projectAndView.project, projectAndView.type.ToViewType(), state);
		}

		/// <summary>
		/// Update the number of projects avaliable (project side drawer) after S/R
		/// </summary>
		public void UpdateNumberOfProjectsMeta()
		{
			// The project count is read again from the backend and pushed to the web state as the
			// ProjectMeta entry.
			State.ProjectMeta = _resources.GetProjectMeta();
			State.UpdateWebState(State.StateType.ProjectMeta);
		}

		/// <summary>
		/// Return a count of verses in a chapter
		/// </summary>
		/// <param name="jsonProjectBookChapter"><see cref="ProjectBookChapterView"/></param>
		/// <returns>Count of verses in a chapter</returns>
		[Preserve]
		[JSCallableMethod("Return a count of verses in a chapter",
			argType = typeof(ProjectBookChapterView))]
		public int GetVersesInChapter([JSON] string jsonProjectBookChapter)
		{
			var request = JObject.Parse(jsonProjectBookChapter).ToObject<ProjectBookChapterView>();
			// The chapter arrives as a string and is parsed here; a value that is not a whole
			// number makes int.Parse throw.
			return _resources.GetVersesInChapter(request.project, request.book, int.Parse(request.chapter));
		}

		/// <summary>
		/// Save content for one chapter of a project from Basic, Formatted or Unformatted content. (html).
		/// </summary>
		/// <param name="pane"></param>
		/// <param name="html">html to save to project usfm. (cannot be empty or null)</param>
		/// <param name="jsonProjectBookChapter"><see cref="ProjectBookChapterView"/>== project name, must not be null</param>
		/// <returns><see cref="AsyncResult"/></returns>
		[Preserve]
		[JSCallableMethod("Save content for one chapter of a project from Basic, Formatted or Unformatted content. (html).",
			argTypes = new[] { typeof(string), typeof(string), typeof(ProjectBookChapterView) },
			tags = "Project")]
		public AsyncResult SaveContentHtml([Pane] string pane, [SimpleData] string html, [JSON] string jsonProjectBookChapter)
		{
			var result = new AsyncResult();
			try
			{
				// ignore changes to pane during this function.
				_projectChangedNotifier.BeginSave(pane);

				// Checks run in this order: whitespace-only html throws, while null html is
				// reported as "invalid args" on the result instead. An empty or blank chapter is
				// never written to the project.
				if (string.IsNullOrWhiteSpace(html) && html != null)
					throw new Exception("Pane does not contain valid html/usfm");
				if (html == null)
				{
					result.Fail("invalid args", null);
					return result;
				}

				ProjectBookChapterView projectBookChapter;
				try
				{
					// Only a JsonSerializationException becomes an "invalid args" result.
					// Malformed JSON raises a different exception from Parse and propagates.
					projectBookChapter = JObject.Parse(jsonProjectBookChapter).ToObject<ProjectBookChapterView>();
				}
				catch (JsonSerializationException)
				{
					result.Fail("invalid args: jsonProjectBookChapter", null);
					return result;
				}

				// The permission check comes before any write, and a refusal is reported on the
				// result rather than thrown.
				if (!_resources.CanSaveChapter(projectBookChapter.project, projectBookChapter.book, projectBookChapter.chapter))
				{
					result.Fail("Permission error.", null);
					return result;
				}

				// save annotations from this chapter only.
				var viewType = "BasicPlus";
				switch (projectBookChapter.view)
				{
					case ProjectViewType.Basic:
						viewType = "BasicPlus";
						break;
					case ProjectViewType.Formatted:
						viewType = "FormattedPlus";
						break;
					case ProjectViewType.Unformatted:
						viewType = "UnformattedPlus";
						break;
				}
				_resources.SetProjectHtml(projectBookChapter.project, projectBookChapter.book, projectBookChapter.chapter, html, viewType);
			}
			finally
			{
				// now we've finished updating the pane and it's usfm, we notify any change listeners
				_projectChangedNotifier.EndSave();

				// Runs after EndSave on every path, including early returns and exceptions, so
				// listeners always learn the pane was saved.
				AfterSave(pane);
				// Completes with success only if no earlier Fail already completed the result, so
				// a reported error is not replaced.
				if (!result.IsComplete) { result.Success(null); }
			}
			return result;
		}

		/// <summary>
		/// Write a whole book of usfm to the project.
		/// </summary>
		/// <param name="usfm">Usfm of book</param>
		/// <param name="jsonProjectBook"><see cref="ProjectBook"/></param>
		/// <returns><see cref="AsyncResult"/></returns>
		[Preserve]
		[JSCallableMethod("Write a whole book of usfm to the project.",
			argTypes = new Type[] { typeof(string), typeof(ProjectBook) },
			tags = "Project")]
		public AsyncResult SaveProjectBookUsfm([SimpleData] string usfm, [JSON] string jsonProjectBook)
		{
			var request = JObject.Parse(jsonProjectBook).ToObject<ProjectBook>();
			// Re-serialising the typed request lets the verse-level save handle book and chapter
			// saves too. Fields that ProjectBook does not have are simply absent from the JSON
			// passed on.
			var json = JObject.FromObject(request).ToString();
			return SaveProjectVerseUsfm(usfm, json);
		}

		/// <summary>
		/// Write a single chapter of usfm to the project.
		/// </summary>
		/// <param name="usfm">Usfm of chapter</param>
		/// <param name="jsonProjectBookChapter"><see cref="ProjectBookChapter"/></param>
		/// <returns><see cref="AsyncResult"/></returns>
		[Preserve]
		[JSCallableMethod("Write a single chapter of usfm to the project.",
			argTypes = new Type[] { typeof(string), typeof(ProjectBookChapter) },
			tags = "Project")]
		public AsyncResult SaveProjectChapterUsfm([SimpleData] string usfm, [JSON] string jsonProjectBookChapter)
		{
			var request = JObject.Parse(jsonProjectBookChapter).ToObject<ProjectBookChapter>();
			// Same round trip as SaveProjectBookUsfm, so a chapter save goes through the
			// verse-level path.
			var json = JObject.FromObject(request).ToString();
			return SaveProjectVerseUsfm(usfm, json);
		}

		/// <summary>
		/// Write a single varse of usfm to the project.
		/// </summary>
		/// <param name="usfm"></param>
		/// <param name="jsonProjectBookChapterVerse"><see cref="ProjectBookChapterVerse"/></param>
		/// <returns><see cref="AsyncResult"/></returns>
		[Preserve]
		[JSCallableMethod("Write a single varse of usfm to the project.",
			argTypes = new Type[] { typeof(string), typeof(ProjectBookChapterVerse) },
			tags = "Project")]
		public AsyncResult SaveProjectVerseUsfm([SimpleData] string usfm, [JSON] string jsonProjectBookChapterVerse)
		{
			var result = new AsyncResult();
			try
			{
				// ignore changes to pane during this function.
				_projectChangedNotifier.BeginSave("none");

				var request = JObject.Parse(jsonProjectBookChapterVerse).ToObject<ProjectBookChapterVerse>();
				_resources.SetProjectUsfm(request.project, request.book, request.chapter, request.verse, usfm);
			}
			finally
			{
				// now we've finished updating the pane and it's usfm, we notify any change listeners
				_projectChangedNotifier.EndSave();

				// Completion sits in finally, so the result is completed with success on every
				// path out of this method.
				result.Success(null);
			}
			return result;
		}

		/// <summary>
		/// Generate a chapter diff between revisions. (Note: for lots of chapters use getChaptersDiffs api instead).
		/// A fromRev or toRev of -1, means (uncommitted) working directory.
		/// </summary>
		/// <param name="jsonUsxDiffRequest"><see cref="UsxDiffRequest"/></param>
		/// <returns>USX string containg diferences</returns>
		[Preserve]
		[JSCallableMethod("Generate a chapter diff between revisions. (Note: for lots of chapters use getChaptersDiffs api instead). A fromRev or toRev of -1, means (uncommitted) working directory.",
			argType = typeof(UsxDiffRequest))]
		public string GetUsxDiff([JSON] string jsonUsxDiffRequest)
		{
			var request = JObject.Parse(jsonUsxDiffRequest).ToObject<UsxDiffRequest>();

			string fromUsfm;
			// A revision of -1 reads the current working copy instead of a stored revision. The
			// "from" side reads request.project and the "to" side reads request.toProject.
			if (request.fromRev == -1)
				fromUsfm = _resources.GetProjectUsfm(request.project, request.book, request.chapter, "-1");
			else
				fromUsfm = _resources.GetVersionedProjectUsfm(request.project, request.book, request.chapter, request.fromRev);

			string toUsfm;
			if (request.toRev == -1)
				toUsfm = _resources.GetProjectUsfm(request.toProject, request.book, request.chapter, "-1");
			else
				toUsfm = _resources.GetVersionedProjectUsfm(request.toProject, request.book, request.chapter, request.toRev);

			// The diff is converted using request.project's settings, even when toProject differs.
			return _resources.ConvertUsfmDiffToUsx(request.project, request.book, request.chapter, fromUsfm, toUsfm, request.addIsDominant);
		}

		/// <summary>
		/// Return a diff between revisions for a single book. (chapter + toProjects fields aren't used for this api)
		/// </summary>
		/// <param name="jsonUsxDiffRequest"><see cref="UsxDiffRequest"/></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return a diff between revisions for a single book. (chapter + toProjects fields aren't used for this api)",
			argType = typeof(UsxDiffRequest),
			tags = "Compare, Revisions")]
		public string GetChaptersDiffs([JSON] string jsonUsxDiffRequest)
		{
			return _resources.GetChaptersDiff(jsonUsxDiffRequest);
		}

		/// <summary>
		/// converts a project view type to a more unambigous external usx/view type.
		/// </summary>
		/// <param name="projectViewType"></param>
		/// <returns>string "BasicPlus", "UnformattedPlus" or "FormattedPlus"</returns>
		public static string ProjectViewTypeToViewName(PTLite.jsInterops.ProjectViewType projectViewType)
		{
			// figure out the view type
			switch (projectViewType)
			{
				// Each view maps to its "Plus" variant; any other value throws rather than
				// guessing a view.
				case ProjectViewType.Basic:
					return "BasicPlus"; // BasicPlus render includes things like \fig - which normal basic doesn't.
				case ProjectViewType.Unformatted:
					return "UnformattedPlus"; // Includes add, wj - compared to un-formatted.
				case ProjectViewType.Formatted:
					return "FormattedPlus"; // Includes ts = which wouldn't show in normal Formatted view.
				default:
					throw new Exception("Unknown View");
			}
		}

		/// <summary>
		/// Removes all cached output for resources.
		/// </summary>
		[Preserve]
		[JSCallableMethod("Removes all cached output for resources.")]
		public void ClearResourceCache()
		{
			_resources.DeleteResourceCache();
		}

		/// <summary>
		/// Get a project's chapter USX.
		/// </summary>
		/// <param name="jsonProjectVerseRef"><see cref="HtmlChapterRequest"/></param>
		/// <returns><see cref="HtmlChapter"/> description of html chapter.</returns>
		[Preserve]
		[JSCallableMethod("Get a project's chapter as HTML.",
			argType = typeof(HtmlChapterRequest),
			returnType = typeof(HtmlChapter))]
		public string GetHtmlChapter([JSON] string jsonProjectVerseRef)
		{
			var request = JObject.Parse(jsonProjectVerseRef).ToObject<HtmlChapterRequest>();
			var viewType = ProjectViewTypeToViewName(request.projectViewType);

			// When book or chapter is missing, both are filled in from verseRef by writing
			// straight into the request fields. The verse that comes out of the parse is
			// discarded.
			if (string.IsNullOrEmpty(request.book) || string.IsNullOrEmpty(request.chapter))
				_resources.ParseVerseRef(request.project, request.verseRef, out request.book, out request.chapter, out string _);

			// Pending consultant-notes state is applied before rendering so the chapter includes
			// it.
			_resources.ApplyConsultantNotesProjectsStateForProject(request.project); // Apply any temporary changes to consultant notes state for this project.
			// Defaults for fields left out of the request: annotations off, spelling annotations
			// off, read-only on, footnote callers shown and derived status shown. The two hide
			// flags are the negation of their show fields.
			var chapter = _resources.GetProjectHtml(request.pane, request.project, request.book, request.chapter, out var cssResult, includeAnnotations: request.includeAnnotations ?? false, includeSpellingAnnotations: request.includeSpellingAnnotations ?? false, forceReadonly: request.forceReadonly ?? true, view: viewType, hidefootnoteCallers: !(request.showFootnoteCallers ?? true), hideDerivedStatus: !(request.showDerivedStatus ?? true));
			// The html is unescaped before it is wrapped in the JSON response.
			chapter = SharedJavascriptUtils.UnescapeNBSPAndQuoteChar(chapter);

			return JObject.FromObject(new HtmlChapter { html = chapter, css = cssResult }).ToString();
		}

		/// <summary>
		/// Return USX for a verse or chapter.
		/// </summary>
		/// <param name="jsonProjectVerseRef"><see cref="ProjectVerseRef"/></param>
		[Preserve]
		[JSCallableMethod("Return USX for a verse or chapter.",
			argType = typeof(ProjectVerseRef),
			tags = "USX")]
		public string GetUsx([JSON] string jsonProjectVerseRef)
		{
			var request = JObject.Parse(jsonProjectVerseRef).ToObject<ProjectVerseRef>();
			_resources.ParseVerseRef(request.project, request.verseRef, out string book, out string chapter, out string verse);
			return _resources.GetProjectUsx(request.project, book, chapter, verse, exact: request.exact);
		}

		/// <summary>
		/// Return Usfm for a verse or chapter.
		/// </summary>
		/// <param name="jsonProjectVerseRef"><see cref="ProjectVerseRef"/></param>
		[Preserve]
		[JSCallableMethod("Return Usfm for a verse or chapter.",
			argType = typeof(ProjectVerseRef),
			tags = "USFM")]
		public string GetUsfm([JSON] string jsonProjectVerseRef)
		{
			var request = JObject.Parse(jsonProjectVerseRef).ToObject<ProjectVerseRef>();
			// When verseRef is blank or does not parse, the request's own book and chapter are
			// used with verse "-1".
			if (string.IsNullOrWhiteSpace(request.verseRef)
				|| !_resources.ParseVerseRef(request.project, request.verseRef, out string book, out string chapter, out string verse))
			{
				book = request.book;
				chapter = request.chapter;
				verse = "-1";
			}
			return _resources.GetProjectUsfm(request.project, book, chapter, verse, exact: request.exact);
		}

		/// <summary>
		/// Return project settings as JSON
		/// </summary>
		/// <param name="jsonProjectSettingsRequest"><see cref="ProjectSettingsRequest"/></param>
		/// <returns><see cref="ScrTextSettings"/></returns>
		[Preserve]
		[JSCallableMethod("Return project settings as JSON", argType = typeof(ProjectSettingsRequest), returnType = typeof(ScrTextSettings), tags = "Project")]
		public string GetProjectSettings([JSON] string jsonProjectSettingsRequest)
		{
			var request = JObject.Parse(jsonProjectSettingsRequest).ToObject<ProjectSettingsRequest>();
			var output = _resources.GetProjectSettings(request.project, request.book);
			// Null settings pass through as null.
			return (output == null) ? null : JObject.FromObject(output).ToString();
		}

		/// <summary>
		/// Save project settings
		/// </summary>
		/// <param name="jsonScrTextSettings"><see cref="ScrTextSettings"/></param>
		[Preserve]
		[JSCallableMethod("Save project settings", argType = typeof(ScrTextSettings), tags = "Project")]
		public void SetProjectSettings([JSON] string jsonScrTextSettings)
		{
			var settings = JObject.Parse(jsonScrTextSettings).ToObject<ScrTextSettings>();
			_resources.SetProjectSettings(settings);
		}

		/// <summary>
		/// Create a new Paratext Project,
		/// </summary>
		/// <param name="jsonNewProjectSettings"><see cref="NewProjectSettings"/></param>
		[Preserve]
		[JSCallableMethod("Create a new Paratext Project,", argType = typeof(NewProjectSettings), tags = "Project")]
		public void CreateNewProject([JSON] string jsonNewProjectSettings)
		{
			var settings = JObject.Parse(jsonNewProjectSettings).ToObject<NewProjectSettings>();
			_resources.CreateNewProject(settings);
		}

		/// <summary>
		/// Gets Project license for specified project GUID.
		/// Returns null if network problems prevent checking.
		/// For unregistered probjects, the projectId field will be null in the returned ProjectLicense.
		/// </summary>
		/// <param name="guid">GUID of SCR project to check license for.</param>
		/// <returns><see cref="JSONProjectLicense"/></returns>
		[Preserve]
		[JSCallableMethod("Gets Project license for specified project GUID. Returns null if network problems prevent checking. For unregistered probjects, the projectId field will be null in the returned ProjectLicense.",
			returnType = typeof(JSONProjectLicense),
			tags = "Project")]
		public string GetProjectLicense([SimpleData] string guid)
		{
			var result = _resources.GetProjectLicense(guid);
			// Null passes through so JavaScript can detect that the license could not be checked.
			return (result == null) ? null : JObject.FromObject(result).ToString();
		}

		/// <summary>
		/// Apply any license changes to a project (project specified using the project GUID)
		/// </summary>
		/// <param name="guid">project guid to refresh.</param>
		[Preserve]
		[JSCallableMethod("Apply any license changes to a project (project specified using the project GUID)", tags = "Project")]
		public void RefreshLicense([SimpleData] string guid)
		{
			_resources.RefreshLicense(guid);
		}

		/// <summary>
		/// Android Only: Open supplied url.
		/// </summary>
		/// <param name="url">web address.</param>
		[Preserve]
		[JSCallableMethod("Android Only: Open supplied url.", tags = "Android")]
		public void OpenUrl([SimpleData] string url)
		{
			_resources.OpenUrl(url);
		}

		/// <summary>
		/// Get font files for a specified font family
		/// </summary>
		/// <param name="fontFamily">the font family to discover</param>
		/// <returns>a list of file paths to font files that make up a font family</returns>
		[Preserve]
		[JSCallableMethod("Get font files for a specified font family", returnType = typeof(string[]), tags = "Font")]
		public string GetFilesForFont([SimpleData] string fontFamily)
		{
			return JArray.FromObject(_resources.GetFilesForFont(fontFamily)).ToString();
		}

		/// <summary>
		/// Return consultant notes for specific project
		/// </summary>
		/// <param name="project"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return consultant notes for specific project", returnType = typeof(IEnumerable<ProjectAndEnabled>), tags = "Project")]
		public string GetConsultantNotesProjectsStateForProject([SimpleData] string project)
		{
			return JArray.FromObject(_resources.GetConsultantNotesProjectsStateForProject(project)).ToString();
		}

		/// <summary>
		/// Save consultant notes for specific project
		/// </summary>
		/// <param name="project"></param>
		/// <param name="consultantNotesProjects"></param>
		[Preserve]
		[JSCallableMethod("Save consultant notes for specific project", argTypes = new Type[] { typeof(string), typeof(IEnumerable<ProjectAndEnabled>) }, tags = "Project")]
		public void SetConsultantNotesProjectsStateForProject([SimpleData] string project, [JSON] string consultantNotesProjects)
		{
			// The payload must be a JSON array of project/enabled entries.
			_resources.SetConsultantNotesProjectsStateForProject(project, JArray.Parse(consultantNotesProjects).ToObject<ProjectAndEnabled[]>());
		}

		/// <summary>
		/// Save localization settings
		/// </summary>
		/// <param name="localizationName">2 char locale</param>
		[Preserve]
		[JSCallableMethod("Save localization settings", tags = "Localization")]
		public void ChangeLocalization([SimpleData] string localizationName)
		{
			_resources.CurrentLocalization = localizationName;

			// Localization is re-initialized and the UI re-rendered straight away. The choice is
			// persisted to global options only when global options were loaded; otherwise the
			// method returns before saving.
			var localizations = _resources.GetLocalizationJSON();
			var rtl = (_resources.DirectionString == "rtl") ? "true" : "false";
			_webView.RunJavascript($"window.loc.initializeLocalization({localizations}, {rtl}, `{_resources.CurrentLocalization}`);");
			_webView.RunJavascript("window.render();");

			if (State.GlobalOptions == null)
				return;

			// The adapter changes the shared global options in place, so saving
			// State.GlobalOptions persists this edit.
			var adapter = new SettingsAdapter(State.GlobalOptions);
			// changing local settings affects this setting, but the result isn't immediate, so update it here.
			adapter.Value["Interface language"] = localizationName;
			// persist changes.
			_resources.SetGlobalOptions(State.GlobalOptions);
		}

		/// <summary>
		/// Return localization settings
		/// </summary>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return localization settings", tags = "Localization")]
		public string GetCurrentLocalization()
		{
			return _resources.CurrentLocalization;
		}
		/// <summary>
		/// Send exception report to bug tracking service
		/// </summary>
		/// <param name="exception"><see cref="JSException"/>.</param>
		[Preserve]
		[JSCallableMethod("Send exception report to bug tracking service", argType = typeof(JSException), tags = "Exception")]
		public void ReportError([JSON] string exception)
		{
			var request = JObject.Parse(exception).ToObject<JSException>();
			_resources.TraceError("ReportError {0} {1}", request.message, request.stack);
			// Every report is traced, but one with neither a message nor a stack is not forwarded
			// to the exception reporter.
			if (string.IsNullOrWhiteSpace(request.message) && string.IsNullOrWhiteSpace(request.stack)) { return; }

			_resources.ReportException(request.message, request.stack);
		}

		/// <summary>
		/// Returns a filename
		/// </summary>
		/// <param name="htmlDump">Must be base64 encoded and contain a full document, from DOCTYPE HTML... Javascript and external css will be stripped.</param>
		/// <returns>filename where screenshot was acutally saved.</returns>
		[Preserve]
		[JSCallableMethod("Returns a filename.", tags = "Screen")]
		public string ScreenGrab([SimpleData] string htmlDump)
		{
			return _resources.TakeScreenshot(htmlDump);
		}

		/// <summary>
		/// Returns issue id
		/// </summary>
		[Preserve]
		[JSCallableMethod("Returns issue id.", argType = typeof(UserFeedback))]
		public string ReportFeedback([JSON] string feedback)
		{
			var request = JObject.Parse(feedback).ToObject<UserFeedback>();
			return _resources.ReportFeedback(
				title: request.title,
				severity: request.severity,
				project: request.project,
				steps: request.steps,
				repeatable: request.repeatable,
				results: request.result,
				expectedResults: request.expectedResult,
				organization: request.organization,
				sendScreenShot: request.sendScreenshot,
				html: request.html,
				screenshotdataurl: request.screenshotDataUrl
			); ;
		}


		/// <summary>
		/// Save global options
		/// </summary>
		/// <param name="jsonGlobalOptions"></param>
		[Preserve]
		[JSCallableMethod("Save global options", argType = typeof(IEnumerable<GlobalOption>), tags = "Options")]
		public void SetGlobalOptions([JSON] string jsonGlobalOptions)
		{
			var options = JArray.Parse(jsonGlobalOptions).ToObject<List<GlobalOption>>();
			_resources.SetGlobalOptions(options);
			// The localization is captured before and after applying the options so that
			// ChangeLocalization runs, and re-renders, only when applying them actually changed
			// the language.
			var old = _resources.CurrentLocalization;
			_resources.ApplyGlobalOptions();
			var curr = _resources.CurrentLocalization;
			if (old != curr)
				ChangeLocalization(curr);
		}

		/// <summary>
		/// Save review mode
		/// </summary>
		/// <param name="jsonReadOnlyLockState"><see cref="ReadOnlyLockStateJSON"/></param>
		[Preserve]
		[JSCallableMethod("Save review mode", argType = typeof(ReadOnlyLockStateJSON), tags = "Review Mode")]
		public void UpdateReviewMode([JSON] string jsonReadOnlyLockState)
		{
			_app.ReadOnlyLockState = JObject.Parse(jsonReadOnlyLockState).ToObject<ReadOnlyLockStateJSON>();
			// The new lock state is stored on the app first, so later calls such as GetBooks and
			// GetCommentFromAnnotationId see it, and only then sent to the web view.
			State.UpdateWebState(State.StateType.ReadOnlyLockState, _app.ReadOnlyLockState);
		}

		/// <summary>
		/// Make UI save all unsaved changes.
		/// </summary>
		public void SaveAll()
		{
			// Only asks JavaScript to save; it does not wait for the save to finish.
			_webView.RunJavascript("window.saveAll();");
		}

		/// <summary>
		/// Write a commit message to specified project.
		/// </summary>
		/// <param name="jsonProjectMessage"><see cref="ProjectMessage"/></param>
		[Preserve]
		[JSCallableMethod("Write a commit message to specified project.",
			argType = typeof(ProjectMessage))]
		public void ForceCommit([JSON] string jsonProjectMessage)
		{
			var request = JObject.Parse(jsonProjectMessage).ToObject<ProjectMessage>();
			// An empty or missing project name does nothing.
			if (string.IsNullOrEmpty(request.project))
				return;
			// The message is written as-is; no check is made for an empty message.
			_resources.Commit(request.project, request.message);
		}

		/// <summary>
		/// Search through text with various options on search scope and sophistication.
		/// limit of -1 means no limit. 0 means default limit (1000).
		/// </summary>
		/// <param name="jsonSearch"><see cref="Search"/></param>
		/// <returns><see cref="SearchResult"/></returns>
		[Preserve]
		[JSCallableMethod("Search through text with various options on search scope and sophistication. limit of -1 means no limit. 0 means default limit (1000).", argType = typeof(Search), returnType = typeof(IEnumerable<SearchResult>), tags = "Search")]
		public string Search([JSON] string jsonSearch)
		{
			var request = JObject.Parse(jsonSearch).ToObject<Search>();
			// Zero means the default of 1000 results; any other value, including -1, is passed
			// through unchanged. Example: 0 becomes 1000 and 50 stays 50.
			var limit = request.limit == 0 ? 1000 : request.limit; // zero is a magic number for default of 1000.g
			// The results are materialized with ToArray before serialization.
			return JArray.FromObject(_resources.Search(request.project, request.search, request.filter, request.restriction, request.book, request.chapter, request.matchCase, request.onlyVerseText, request.bookList, limit).ToArray()).ToString();
		}

		/// <summary>
		/// Execute specified basic checks and return results
		/// </summary>
		/// <param name="jsonRunBasicChecks"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Execute specified basic checks and return results", argType = typeof(RunBasicChecks), returnType = typeof(IEnumerable<CheckResult>), tags = "Basic Checks")]
		public string RunBasicChecks([JSON] string jsonRunBasicChecks)
		{
			var request = JObject.Parse(jsonRunBasicChecks).ToObject<RunBasicChecks>();
			return JArray.FromObject(_resources.RunBasicChecks(request.project, request.checks, request.books, request.firstChapter, request.lastChapter).ToArray()).ToString();
		}

		/// <summary>
		/// Return a list of available basic checks
		/// </summary>
		/// <returns><see cref="CheckDefinition"/></returns>
		[Preserve]
		[JSCallableMethod("Return a list of available basic checks", returnType = typeof(IEnumerable<CheckDefinition>), tags = "Basic Checks")]
		public string GetAvailableChecksNames()
		{
			return JArray.FromObject(_resources.GetAvailableChecksNames().ToArray()).ToString();
		}

		/// <summary>
		/// Notify the backend that a modal dialog is shown.
		/// Currenty only used on Android.
		/// </summary>
		/// <param name="b"></param>
		[Preserve]
		[JSCallableMethod("Notify the backend that a modal dialog is shown. Currenty only used on Android.", tags = "Handshake Synchronization")]
		public void SetModalDialogShown([SimpleData] string b)
		{
			// A value that does not parse as a bool is ignored and the modal count is left
			// unchanged.
			if (bool.TryParse(b, out bool isShown))
			{
				SetModalDialogShown(isShown);
			}
		}

		/// <summary>
		/// Notify the backend that the WiFI Direct Request Permission dialog is shown.
		/// </summary>
		/// <param name="b"></param>
		[Preserve]
		[JSCallableMethod("Notify the backend that the WiFI Direct Request Permission dialog is shown.", tags = "Handshake Synchronization")]
		public void SetWifiDirectRequestPermissionDialogShown([SimpleData] string b)
		{
			// A value that does not parse as a bool leaves the flag unchanged.
			if (bool.TryParse(b, out bool isShown))
			{
				_wifiDirectRequestPermissionDialogShown = isShown;
			}
		}

		/// <summary>
		/// Set true if an intermediate gui transition dialog is shown.
		/// </summary>
		/// <param name="shown">true if shown.</param>
		private void SetModalDialogShown(bool shown)
		{
			// Tracks how many modal dialogs are open, not just whether one is. Each show adds one
			// and each hide takes one away. The event fires only when the count crosses between
			// zero and non-zero. Example: show, show, hide takes the count 0→1→2→1 and raises the
			// event once, on the first show.
			var wasShown = _modalState > 0;
			if (shown)
				_modalState++;
			else
				_modalState--;
			// Clamps at zero so a surplus hide cannot leave the counter negative. Otherwise a
			// later single show would fail to reach 1 and never report a modal state.
			if (_modalState < 0)
				_modalState = 0;
			// Compares the state before and after the change so that nested dialogs do not raise
			// repeated notifications. The argument passed is the direction of this call, which at
			// a transition matches the new state.
			if ((_modalState > 0) != wasShown)
				ModalDialogStateChanged(shown);
		}

		/// <summary>
		/// Return requested page from Paratext Lite log on local device
		/// </summary>
		/// <param name="page">Which log page to return eg. -1 returns first log file, 0 - returns most recent, 1 - second most recent etc.</param>
		/// <returns>Base64 encoded log data</returns>
		[Preserve]
		[JSCallableMethod("Return requested page from Paratext Lite log on local device",
			returns = "base64 : string",
			tags = "Log")]
		public string GetLogPageReverse([SimpleData] string page)
		{
			// A page that is not an integer returns null instead of throwing.
			if (!int.TryParse(page, out var iPage))
				return null;
			var result = _resources.GetLogPageReverse(iPage); // where page 0 is most recent log file
			if (result == null)
				return null;
			// The log text is UTF-8 encoded and then Base64 encoded, so the whole log travels as a
			// single ASCII string.
			var encodedResult = Convert.ToBase64String(Encoding.UTF8.GetBytes(result));
			return encodedResult;
		}

		/// <summary>
		/// Delete custom settings on local device
		/// </summary>
		[Preserve]
		[JSCallableMethod("Delete custom settings on local device", tags = "System")]
		public void ResetSettings()
		{
			// The progress message is shown before the reset and the restart, and is closed only
			// after both return.
			_webView.RunJavascript("window.showProgress('Resetting settings.');");
			_resources.ResetSettings();
			_app.RestartMainActivity();
			_webView.RunJavascript("window.closeProgress();");
		}

		/// <summary>
		/// Grant permission a wifi direct session.
		/// </summary>
		/// <param name="jsonPermission"></param>
		[Preserve]
		[JSCallableMethod("Grant permission a wifi direct session.", argType = typeof(WifiDirectPermission), tags = "Authorization")]
		public void WifiDirectGrantPermission([JSON] string jsonPermission)
		{
			var permission = JObject.Parse(jsonPermission).ToObject<WifiDirectPermission>();
			WifiDirectPermissions.GrantPermission(permission);
		}

		/// <summary>
		/// Open Wifi Settings
		/// </summary>
		[Preserve]
		[JSCallableMethod("Open Wifi Settings", tags = "Android, System")]
		public void OpenWiFiSettings()
		{
			_resources.OpenWiFiSettings();
		}

		#region SLT
		/// <summary>
		/// Return readable book name based on book id
		/// </summary>
		/// <param name="bookId">three char book code eg. "MAT"</param>
		/// <returns>English name.</returns>
		[Preserve]
		[JSCallableMethod("Return readable book name based on book id", tags = "SLT")]
		public string BookIdToName([SimpleData] string bookId)
		{
			return _resources.BookIdToName(bookId);
		}

		/// <summary>
		/// Return a book number based on book name
		/// </summary>
		/// <param name="bookName"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return a book number based on book name", tags = "SLT")]
		public int BookNameToNumber([SimpleData] string bookName)
		{
			return _resources.BookNameToNumber(bookName);
		}

		/// <summary>
		/// Return a book number based on book ID
		/// </summary>
		/// <param name="bookNumber"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return a book number based on book ID", tags = "SLT")]
		public string BookNumberToId([SimpleData] string bookNumber)
		{
			// A number that cannot be parsed returns null without calling the backend.
			if (!int.TryParse(bookNumber, out var iBookNumber))
				return null;
			return _resources.BookNumberToId(iBookNumber);
		}

		/// <summary>
		/// Return a book name based on book number
		/// </summary>
		/// <param name="bookNumber"></param>
		[Preserve]
		[JSCallableMethod("Return a book name based on book number", tags = "SLT")]
		public string BookNumberToName([SimpleData] string bookNumber)
		{
			// Same parse guard as BookNumberToId.
			if (!int.TryParse(bookNumber, out var iBookNumber))
				return null;
			return _resources.BookNumberToName(iBookNumber);
		}

		/// <summary>
		/// Return a list of all Book objects in the current project with bookNum, bookId and bookName properties
		/// </summary>
		/// <returns><see cref="Book"/></returns>
		[Preserve]
		[JSCallableMethod("Return a list of all Book objects in the current project with bookNum, bookId and bookName properties",
			returnType = typeof(IEnumerable<Book>),
			tags = "SLT, Canon")]
		public string GetCanon()
		{
			List<Book> books = new List<Book>();
			// The loop is inclusive of LastBook, starting at book number 1.
			for (int i = 1; i <= SIL.Scripture.Canon.LastBook; i++) // obsolete books left in so that it may be altered to show other texts (NTPsalms152, Bel, 3Ezra, 4Ezra, EpJer, Jdt, AddEsth, EsthGr, PrAzar, Sus, 1Macc, 2Macc, 3Macc, 4Macc, EpLao_STUBExtra, PrMan, XXA, XXB, XXC, XXD, XXE, XXF, XXG, FrSir)
				books.Add(_resources.GetBook(i));
			return JArray.FromObject(books).ToString();
		}

		#region deprecated
		/// <summary>
		/// return a Greek transliteration
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("return a Greek transliteration", tags = "Deprecated, SLT")]
		public string GreekTrans([SimpleData] string str)
		{
			return _resources.GreekTrans(str);
		}

		/// <summary>
		/// return a Hebrew transliteration
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("return a Hebrew transliteration", tags = "Deprecated, SLT")]
		public string HebrewTrans([SimpleData] string str)
		{
			return _resources.HebrewTrans(str);
		}
		#endregion
		#endregion

		/// <summary>
		/// Hide project in Send/Receive listing
		/// </summary>
		/// <param name="id"></param>
		[Preserve]
		[JSCallableMethod("Hide project in Send/Receive listing", tags = "SendReceive")]
		public void HideSRProject([SimpleData] string id)
		{
			_resources.HideSRProject(id, true);
		}

		/// <summary>
		/// Unhide project in Send/Receive listing
		/// </summary>
		/// <param name="id"></param>
		[Preserve]
		[JSCallableMethod("Unhide project in Send/Receive listing", tags = "SendReceive")]
		public void UnhideSRProject([SimpleData] string id)
		{
			_resources.HideSRProject(id, false);
		}

		/// <summary>
		/// Return Versification file contents.
		/// (specify file name without extenstion. eg. 'eng', 'org' or 'custom')
		/// </summary>
		/// <param name="name">Name of file to parse.</param>
		/// <returns>Returns contents of nameArgs file.</returns>
		[Preserve]
		[JSCallableMethod("Return Versification file contents. (specify file name without extenstion. eg. 'eng', 'org' or 'custom')", tags = "Versification")]
		public string GetVersification([SimpleData] string name)
		{
			var contents = _resources.GetVersificationFile(name);
			if (contents == null)
				return null;
			// JsonConvert.ToString yields a quoted, escaped JSON string literal, so line breaks
			// and quotes in the file survive the trip to JavaScript.
			return JsonConvert.ToString(contents);
		}

		/// <summary>
		/// Return custom versification file contents
		/// </summary>
		/// <param name="project">project name.</param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return custom versification file contents", tags = "Versification")]
		public string GetCustomVersification([SimpleData] string project)
		{
			var contents = _resources.GetCustomVersificationFile(project);
			if (contents == null)
				return null;
			// Same quoting as GetVersification.
			return JsonConvert.ToString(contents);
		}

		/// <summary>
		/// Returns string or null if no more.
		/// </summary>
		/// <param name="jsonVerseRefJS">VerseRef start position. <see cref="VerseRefJS"/></param>
		/// <param name="previous">True if you want the previous unfinished verse; false is you want the next one.</param>
		/// <returns><see cref="VerseRefJS"/></returns>
		public string GetUnfinishedVerse(string jsonVerseRefJS, bool previous)
		{
			var verseRefJS = JObject.Parse(jsonVerseRefJS).ToObject<VerseRefJS>();
			var verseRef = _resources.GetUnfinishedVerse(verseRefJS, previous);
			// Null when there is no further unfinished verse in the requested direction.
			return (verseRef == null) ? null : JObject.FromObject(verseRef).ToString();
		}

		/// <summary>
		/// Get the next unfinished or outdated verse.
		/// </summary>
		/// <param name="jsonVerseRefJS">VerseRef start position. <see cref="VerseRefJS"/></param>
		/// <returns><see cref="VerseRefJS"/></returns>
		[Preserve]
		[JSCallableMethod("Get the next unfinished or outdated verse.", argType = typeof(VerseRefJS), returnType = typeof(VerseRefJS), tags = "BackTranslation")]
		public string GetNextUnfinishedVerse([JSON] string jsonVerseRefJS)
		{
			// Public so other C# code can call it, but only the two wrappers below are exposed to
			// JavaScript.
			return GetUnfinishedVerse(jsonVerseRefJS, false);
		}

		/// <summary>
		/// Get the previous unfinished or outdated verse.
		/// </summary>
		/// <param name="jsonVerseRefJS">VerseRef start position. <see cref="VerseRefJS"/></param>
		/// <returns><see cref="VerseRefJS"/></returns>
		[Preserve]
		[JSCallableMethod("Get the previous unfinished or outdated verse.", argType = typeof(VerseRefJS), returnType = typeof(VerseRefJS), tags = "BackTranslation")]
		public string GetPrevUnfinishedVerse([JSON] string jsonVerseRefJS)
		{
			return GetUnfinishedVerse(jsonVerseRefJS, true);
		}

		/// <summary>
		/// Get Global Application Options.
		/// </summary>
		/// <returns>Collection of global options <see cref="GlobalOption"/></returns>
		[Preserve]
		[JSCallableMethod("Get Global Application Options.",
			returnType = typeof(List<GlobalOption>),
			tags = "Options")]
		public string GetGlobalOptions()
		{
			// Returns the copy held in State, which is loaded at construction and changed by
			// ChangeLocalization, not a fresh read from the backend.
			return JArray.FromObject(State.GlobalOptions).ToString();
		}

		/// <summary>
		/// Save user registration information
		/// </summary>
		/// <param name="jsonRegistrationDetails"><see cref="RegistrationDetails"/></param>
		[Preserve]
		[JSCallableMethod("Save user registration information", tags = "Registration")]
		public void UpdateUserInfo([JSON] string jsonRegistrationDetails)
		{
			// Captured before the update, so the caches can be cleared when the first user is
			// registered.
			var hadNoUser = string.IsNullOrWhiteSpace(_resources.GetRegisteredUser().name);
			var restart = _resources.UpdateRegistration(jsonRegistrationDetails);
			State.RegistrationDetails = _resources.GetRegisteredUser();
			// The UI receives the new registration details before validity is checked, so even a
			// rejected registration is shown.
			SendRegInfoToUI();
			// An unregistered result shows the error dialog and stops, skipping both the restart
			// and the cache clearing.
			if (!_resources.IsRegistered) { _webView.RunJavascript("window.showRegDialog('error');"); return; }
			// When the backend asks for a restart, caches are cleared and the main activity
			// restarts. The first-user check below is then not reached.
			if (restart)
			{
				_webView.RunJavascript("window.showProgress('Restarting app to apply user change.');");
				_resources.ClearCaches();
				_app.RestartMainActivity();
				return;
			}
			// Without a restart, caches are cleared only when going from no user name to a
			// registered user.
			if (hadNoUser)
				_resources.ClearCaches();
		}

		/// <summary>
		/// Confirm the registration code and user name form a valid registration and the registration is accepted
		/// </summary>
		/// <param name="jsonRegistrationDetails"><see cref="RegistrationDetails"/></param>
		/// <returns>true if valid registration</returns>
		[Preserve]
		[JSCallableMethod("Confirm the registration code and user name form a valid registration and the registration is accepted", tags = "Registration")]
		public bool IsValidRegistration([JSON] string jsonRegistrationDetails)
		{
			var details = JObject.Parse(jsonRegistrationDetails).ToObject<RegistrationDetails>();
			// Only the name and code fields of the request are checked.
			return _resources.IsValidRegistration(details.name, details.code);
		}

		/// <summary>
		/// Return a collection of project specific user permission objects including username, role, permission on each book in the project, which books are editable and other permissions
		/// </summary>
		/// <param name="project"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return a collection of project specific user permission objects including username, role, permission on each book in the project, which books are editable and other permissions",
			returnType = typeof(string[]),
			tags = "Permissions, Authorization")]
		public string GetUserPermissions([SimpleData] string project)
		{
			var result = _resources.GetUserPermissions(project);
			// Null permissions pass through as null.
			return (result == null) ? null : JArray.FromObject(result).ToString();
		}

		/// <summary>
		/// Return a collection of  project specific other permissions known to the permission manager class. including TermsList, Renderings, Spellings, Passages, Progress, Edit Markers, Formatted View, Unformatted View
		/// </summary>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return a collection of  project specific other permissions known to the permission manager class. including TermsList, Renderings, Spellings, Passages, Progress, Edit Markers, Formatted View, Unformatted View",
			returnType = typeof(string[]),
			tags = "Permissions, Authorization")]
		public string GetAllOtherPermissions()
		{
			return JArray.FromObject(_resources.GetAllOtherPermissions()).ToString();
		}

		/// <summary>
		/// Save a collection of project specific user permission objects including username, role, permission on each book in the project, which books are editable and other permissions
		/// </summary>
		/// <param name="jsonProjectUserPermissions"><see cref="ProjectUserPermissions"/></param>
		[Preserve]
		[JSCallableMethod("Save a collection of project specific user permission objects including username, role, permission on each book in the project, which books are editable and other permissions", tags = "Permissions, Authorization")]
		public void SetUserPermissions([JSON] string jsonProjectUserPermissions)
		{
			var pup = JObject.Parse(jsonProjectUserPermissions).ToObject<ProjectUserPermissions>();
			// The whole permission set for the project is passed in one call.
			_resources.SetUserPermissions(pup.project, pup.permissions);
		}

		/// <summary>
		/// Add a user to a project with a nominal set of basic permissions
		/// </summary>
		/// <param name="jsonProjectUser"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Add a user to a project with a nominal set of basic permissions", tags = "Permissions, Authorization")]
		public string AddUserToProject([JSON] string jsonProjectUser)
		{
			var user = JObject.Parse(jsonProjectUser).ToObject<ProjectUser>();
			return _resources.AddUserToProject(user.project, user.user);
		}

		/// <summary>
		/// Remove a user from a project along with associated permissons
		/// </summary>
		/// <param name="jsonProjectUser"></param>
		[Preserve]
		[JSCallableMethod("Remove a user from a project along with associated permissons", tags = "Permissions, Authorization")]
		public void RemoveUserFromProject([JSON] string jsonProjectUser)
		{
			var user = JObject.Parse(jsonProjectUser).ToObject<ProjectUser>();
			_resources.RemoveUserFromProject(user.project, user.user);
		}

		/// <summary>
		/// Modify a users role within a specified project
		/// </summary>
		/// <param name="jsonProjectUserRole"></param>
		[Preserve]
		[JSCallableMethod("Modify a users role within a specified project", tags = "Authorization")]
		public void ChangeUserRole([JSON] string jsonProjectUserRole)
		{
			var pur = JObject.Parse(jsonProjectUserRole).ToObject<ProjectUserRole>();
			_resources.ChangeUserRole(pur.project, pur.user, pur.role);
		}
		/// <summary>
		/// Return the copyright notice for a specified project
		/// </summary>
		/// <param name="project"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return the copyright notice for a specified project")]
		public string GetProjectCopyrightNotice([SimpleData] string project)
		{
			return _resources.GetProjectCopyrightNotice(project);
		}

		/// <summary>
		/// Return an auto-corrected version of text
		/// </summary>
		/// <param name="jsonAutoCorrectText"><see cref="AutoCorrectText"/></param>
		/// <returns>replacement</returns>
		[Preserve]
		[JSCallableMethod("Return an auto-corrected version of text", tags = "AutoCorrect")]
		public string AutoCorrect([JSON] string jsonAutoCorrectText)
		{
			var request = JObject.Parse(jsonAutoCorrectText).ToObject<AutoCorrectText>();
			var context = request.context;
			var project = request.project;
			return _resources.AutoCorrect(project, context);
		}

		/// <summary>
		/// Return the length of the minimum text context needed to provide auto-correct operations
		/// </summary>
		/// <param name="project"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return the length of the minimum text context needed to provide auto-correct operations", tags = "AutoCorrect")]
		public int DetermineAutoCorrectContextNeeded([SimpleData] string project)
		{
			return _resources.DetermineAutoCorrectContextNeeded(project);
		}

		/// <summary>
		/// Return all of the auto-correct strings for the specified project
		/// </summary>
		/// <param name="project"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return all of the auto-correct strings for the specified project", returnType = typeof(string[]), tags = "AutoCorrect")]
		public string ReadAutoCorrect([SimpleData] string project)
		{
			var entries = _resources.ReadAutoCorrect(project);
			// A null result returns an empty string rather than an empty JSON array.
			if (entries == null)
				return string.Empty;
			return JArray.FromObject(entries).ToString();
		}

		/// <summary>
		/// Save an update to the auto-correct values for a project
		/// </summary>
		/// <param name="jsonAutoCorrectDetails"><see cref="AutoCorrectJSON"/></param>
		[Preserve]
		[JSCallableMethod("Save an update to the auto-correct values for a project", tags = "AutoCorrect")]
		public void UpdateAutoCorrect([JSON] string jsonAutoCorrectDetails)
		{
			var request = JObject.Parse(jsonAutoCorrectDetails).ToObject<AutoCorrectJSON>();
			_resources.UpdateAutoCorrect(request.project, request.entries);
		}

		/// <summary>
		/// Import a project from a URL that references a project on an HG(Mercurial) server
		/// </summary>
		/// <param name="url"></param>
		[Preserve]
		[JSCallableMethod("Import a project from a URL that references a project on an HG(Mercurial) server", tags = "Debug")]
		public void ImportProjectFromURL([SimpleData] string url)
		{
			// The progress indicator opens before the import and closes after it; an exception
			// thrown by the import skips the close.
			_webView.RunJavascript("window.showProgress('Getting project');");
			// All whitespace is removed, including inside the value. Example: "ab c\n" becomes
			// "abc".
			url = Regex.Replace(url, @"\s+", string.Empty);
			_resources.ImportProjectFromURL(url);
			_webView.RunJavascript("window.closeProgress();");
		}

		/// <summary>
		/// Return the workspace layout store on the local system
		/// </summary>
		/// <param name="layoutName"></param>
		/// <returns>A JSON description of workspaces layouts.</returns>
		[Preserve]
		[JSCallableMethod("Return the workspace layout store on the local system", returns = "A JSON description of workspaces layouts.", tags = "Workspaces")]
		public string GetWorkspacesLayout([SimpleData] string layoutName)
		{
			var result = _resources.GetWorkspaces(layoutName);
			// A missing layout returns null.
			return (result == null) ? null : JObject.FromObject(result).ToString();
		}

		/// <summary>
		/// Save the current active workspace layout with a name to the local system
		/// </summary>
		/// <param name="layoutName"></param>
		/// <param name="jsonGlobalState"><see cref="GlobalState"/></param>
		[Preserve]
		[JSCallableMethod("Save the current active workspace layout with a name to the local system", tags = "Workspaces")]
		public void SaveWorkspacesLayout([SimpleData] string layoutName, [JSON] string jsonGlobalState)
		{
			var globalState = JObject.Parse(jsonGlobalState).ToObject<GlobalState>();
			_resources.SaveWorkspaces(layoutName, globalState);
		}

		/// <summary>
		/// Delete the workspace layout referenced by the layoutName parameter
		/// </summary>
		/// <param name="layoutName"></param>
		[Preserve]
		[JSCallableMethod("Delete the workspace layout referenced by the layoutName parameter", tags = "Workspaces")]
		public void DeleteWorkspaceLayout([SimpleData] string layoutName)
		{
			_resources.DeleteWorkspaceLayout(layoutName);
		}

		/// <summary>
		/// Return a list of previously defined layouts
		/// </summary>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return a list of previously defined layouts", returnType = typeof(string[]), tags = "Workspaces")]
		public string GetUserWorkspaceLayoutNames()
		{
			return _resources.GetUserWorkspaceLayoutNames();
		}

		/// <summary>
		/// Return a list of peer to peer devices that are discoverable
		/// </summary>
		/// <returns>PeerDevice</returns>
		[Preserve]
		[JSCallableMethod("Return a list of peer to peer devices that are discoverable", returnType = typeof(AddressAndLabel[]), tags = "PeerToPeer")]
		public string QueryOtherDevices()
		{
			return _resources.QueryOtherDevices();
		}

		/// <summary>
		/// Return a list of files and folders in the specified path
		/// </summary>
		/// <param name="relativePath">Path to get files and subfolders in.</param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return a list of files and folders in the specified path", returnType = typeof(Folder[]), tags = "Debug, File Explorer")]
		public string GetFilesAndFolders([SimpleData] string relativePath)
		{
			var folder = _resources.GetFilesAndFolders(relativePath);
			// A missing folder gives null rather than an empty object.
			return (folder == null) ? null : JObject.FromObject(folder).ToString();
		}

		/// <summary>
		/// Delete the specified file
		/// </summary>
		/// <param name="relativePath"></param>
		[Preserve]
		[JSCallableMethod("Delete the specified file", tags = "Debug, File Explorer")]
		public void DeleteFile([SimpleData] string relativePath)
		{
			_resources.DeleteFile(relativePath);
		}

		/// <summary>
		/// Return the contents of the specified file
		/// </summary>
		/// <param name="relativePath"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return the contents of the specified file", tags = "Debug, File Explorer")]
		public string ReadFile([SimpleData] string relativePath)
		{
			var result = _resources.ReadFile(relativePath);
			// File contents are wrapped in an object with a single contents field, so JavaScript
			// always receives JSON.
			return (result == null) ? null : JObject.FromObject(new { contents = result }).ToString();
		}

		/// <summary>
		/// Return a list of words in a project
		/// </summary>
		/// <param name="jsonWordListRequest"><see cref="WordListRequest"/></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return a list of words in a project", returnType = typeof(WordListEntry[]), tags = "Wordlist, Project")]
		public string GetWordList([JSON] string jsonWordListRequest)
		{
			var wordListRequest = JObject.Parse(jsonWordListRequest).ToObject<WordListRequest>();
			return JArray.FromObject(_resources.GetWordList(wordListRequest)).ToString();
		}

		/// <summary>
		/// Return one word from a project wordlist
		/// </summary>
		/// <param name="jsonWordOccurrenceRequest"><see cref="WordOccurrenceRequest"/></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return one word from a project wordlist",
			returnType = typeof(WordListEntry),
			tags = "Wordlist")]
		public string GetWordListSingleWord([JSON] string jsonWordOccurrenceRequest)
		{
			var wordOccurrenceRequest = JObject.Parse(jsonWordOccurrenceRequest).ToObject<WordOccurrenceRequest>();
			return JObject.FromObject(_resources.GetWordListSingleWord(wordOccurrenceRequest)).ToString();
		}

		/// <summary>
		/// Return the verses from a project where a word occurs. 
		///
		/// Args: 
		/// versesFilter : ('AllBooks' | 'CurrentBook' | 'CurrentChapter'). 
		/// wordsFilter : ('Correct' | 'Incorrect' | 'Unknown') 
		/// </summary>
		/// <param name="jsonWordOccurrenceRequest"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return the verses from a project where a word occurs. \n\n Args: \n versesFilter : ('AllBooks' | 'CurrentBook' | 'CurrentChapter'). \r wordsFilter : ('Correct' | 'Incorrect' | 'Unknown') ",
			argType = typeof(WordOccurrenceRequest),
			returnType = typeof(WordListVerseEntry[]),
			tags = "Wordlist")]
		public string GetWordOccurrence([JSON] string jsonWordOccurrenceRequest)
		{
			var wordOccurrenceRequest = JObject.Parse(jsonWordOccurrenceRequest).ToObject<WordOccurrenceRequest>();
			return JArray.FromObject(_resources.GetWordOccurrence(wordOccurrenceRequest)).ToString();
		}

		/// <summary>
		/// Get the spelling status of a word in the word list - Unknown, Correct, Incorrect.
		/// Deprecated use wordListCheckPhraseSpelling
		/// </summary>
		/// <param name="jsonWordSpellingStatus"><see cref="WordSpellingStatus"/></param>
		/// <returns>spelling status one of (Unknown, Correct, Incorrect)</returns>
		[Preserve]
		[JSCallableMethod("Get the spelling status of a word in the word list - Unknown, Correct, Incorrect. Deprecated use wordListCheckPhraseSpelling", argType = typeof(WordSpellingStatus), tags = "Wordlist, Deprecated", returns = "spelling status one of (Unknown, Correct, Incorrect)", returnType = typeof(string))]
		public string GetWordListWordSpellingStatus([JSON] string jsonWordSpellingStatus)
		{
			var wordSpellingStatus = JObject.Parse(jsonWordSpellingStatus).ToObject<WordSpellingStatus>();
			return _resources.GetWordSpellingStatus(wordSpellingStatus);
		}

		/// <summary>
		/// Modify the spelling status of a word in the word list - Unknown, Correct, Incorrect
		/// </summary>
		/// <param name="jsonUpdateWordSpellingStatus"><see cref="WordSpellingStatus"/></param>
		[Preserve]
		[JSCallableMethod("Modify the spelling status of a word in the word list - Unknown, Correct, Incorrect", argType = typeof(WordSpellingStatus), tags = "Wordlist")]
		public void UpdateWordListWordSpellingStatus([JSON] string jsonUpdateWordSpellingStatus)
		{
			var wordSpellingStatus = JObject.Parse(jsonUpdateWordSpellingStatus).ToObject<WordSpellingStatus>();
			_resources.UpdateWordSpellingStatus(wordSpellingStatus);
		}

		/// <summary>
		/// Parse phrase and return collection of words and spelling status
		/// </summary>
		/// <param name="jsonProjectAndPhrase"><see cref="ProjectAndPhrase"/></param>
		/// <returns><see cref="WordSpellingStatus"/></returns>
		[Preserve]
		[JSCallableMethod("Parse phrase and return collection of words and spelling status", argType = typeof(ProjectAndPhrase), tags = "Wordlist", returnType = typeof(IEnumerable<WordSpellingStatus>))]
		public string WordListCheckPhraseSpelling([JSON] string jsonProjectAndPhrase)
		{
			var request = JObject.Parse(jsonProjectAndPhrase).ToObject<ProjectAndPhrase>();
			return JArray.FromObject(_resources.WordListCheckPhraseSpelling(request.project, request.phrase)).ToString();
		}

		/// <summary>
		/// Get Spelling suggestions for incorrecly spelt word. If a correction already exists this will be returned first.
		/// (specify optional limit to set max number of results)
		/// </summary>
		/// <param name="jsonSpellingSuggestionRequest"></param>
		/// <returns><see cref="SpellingSuggestionResult"/></returns>
		[Preserve]
		[JSCallableMethod("Get Spelling suggestions for incorrecly spelt word. If a correction already exists this will be returned first. (specify optional limit to set max number of results)",
			argType = typeof(SpellingSuggestionRequest),
			tags = "Wordlist",
			returnType = typeof(IEnumerable<SpellingSuggestionResult>))]
		public string GetSpellingSuggestions([JSON] string jsonSpellingSuggestionRequest)
		{
			var request = JObject.Parse(jsonSpellingSuggestionRequest).ToObject<SpellingSuggestionRequest>();
			return JArray.FromObject(_resources.GetSpellingSuggestions(request.project, request.word, request.limit)).ToString();
		}

		/// <summary>
		/// Update about page with app version numbers etc.
		/// </summary>
		public void RefreshAppInfo()
		{
			// Reads app info again and pushes only the AppInfo entry of the web state.
			State.AppInfo = _resources.GetAppInfo();
			State.UpdateWebState(State.StateType.AppInfo);
		}

		/// <summary>
		/// Return a list of stages for each of the open projects.
		/// </summary>
		/// <param name="jsonProjects"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return a list of stages for each of the open projects.", returnType = typeof(List<ProjectStages>), tags = "Project Progress")]
		public string GetOpenProjectStages([JSON] string jsonProjects)
		{
			var request = JObject.Parse(jsonProjects).ToObject<Projects>();
			var stages = new List<ProjectStages>();
			// Grouping by the name itself removes duplicate project names, so each project appears
			// at most once. Example: ["A","B","A"] gives ["A","B"].
			foreach (var project in (from x in request.projects group x by x into g select g.Key))
			{
				// The project plan drop down view includes dummy stages that may not actually exist in the SCR_Data file.
				// It also excludes stages we've not defined labels for.
				// It's up to us to ensure the UI behaves sensibly with regards to this restriction.
				// If our UI default is something not in the list then we need to ensure UI still shows the value.
				var restricted = _app.ReadOnlyLockState?.restrictedStages?.FirstOrDefault(x => x.name == project)?.stage;
				var stageList = _resources.GetProjectStages(project); // a null entry means the project has no scrdata
				// Projects whose stage list is null are left out of the result entirely rather
				// than sent with an empty list.
				if (stageList != null)
				{
					stages.Add(new ProjectStages
					{
						name = project,
						value = restricted ?? string.Empty,
						stages = stageList.Select(s => new ProjectStage
						{
							id = s.Item1,
							label = s.Item2
						}).ToArray()
					});
				}
			}
			return JArray.FromObject(stages).ToString();
		}

		/// <summary>
		/// Return tasks and checks for current user within a project
		/// </summary>
		/// <param name="jsonProjectBookChapter"><see cref="ProjectBookChapterView"/> book id to get tasks for.</param>
		/// <returns><see cref="MyTaskRowBase"/></returns>
		[Preserve]
		[JSCallableMethod("Return tasks and checks for current user within a project", returnType = typeof(MyTaskRowBase[]), tags = "Project Progress")]
		public string GetMyTasksAndChecks([JSON] string jsonProjectBookChapter)
		{
			var projectBookChapter = JObject.Parse(jsonProjectBookChapter).ToObject<ProjectBookChapterView>();
			// A request without a book returns null instead of querying the backend.
			if (projectBookChapter.book == null)
				return null;
			return JArray.FromObject(_resources.GetMyTasksAndChecks(projectBookChapter.project, projectBookChapter.book)).ToString();
		}

		/// <summary>
		/// Return the book id for the next book with tasks
		/// </summary>
		/// <param name="jsonProjectBookChapter"><see cref="ProjectBookChapterView"/> != null</param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return the book id for the next book with tasks", tags = "Project Progress")]
		public string GetNextBookWithMyTasks([JSON] string jsonProjectBookChapter)
		{
			var projectBookChapter = JObject.Parse(jsonProjectBookChapter).ToObject<ProjectBookChapterView>();
			// The final argument selects the search direction: true searches forward here and
			// false searches backward in GetPrevBookWithMyTasks.
			return _resources.GetNextBookWithMyTasks(projectBookChapter.project, projectBookChapter.book, true);
		}

		/// <summary>
		/// Return the book id for the previous book with tasks
		/// </summary>
		/// <param name="jsonProjectBookChapter"><see cref="ProjectBookChapterView"/> == null</param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return the book id for the previous book with tasks", tags = "Project Progress")]
		public string GetPrevBookWithMyTasks([JSON] string jsonProjectBookChapter)
		{
			var projectBookChapter = JObject.Parse(jsonProjectBookChapter).ToObject<ProjectBookChapterView>();
			return _resources.GetNextBookWithMyTasks(projectBookChapter.project, projectBookChapter.book, false);
		}

		/// <summary>
		/// Locks for updating task state.
		/// Update task modifies the return value of GetTasksAndChecks and it's all to easy to mess up and end up locking two things, causing UI to lock up etc...
		/// </summary>
		private object _taskUpdaterLock = new object();

		/// <summary>
		/// Update a task with the specified action and returns the updated task
		/// </summary>
		/// <param name="jsonUpdateTask"><see cref="UpdateTask"/></param>
		/// <returns><see cref="MyTaskRowBase"/></returns>
		[Preserve]
		[JSCallableMethod("Update a task with the specified action and returns the updated task", returnType = typeof(MyTaskRowBase), tags = "Project Progress")]
		public string UpdateTask([JSON] string jsonUpdateTask)
		{
			var updateTask = JObject.Parse(jsonUpdateTask).ToObject<UpdateTask>();
			MyTaskRowBase result;
			// Both the update and the null check happen under the shared lock. Serialization runs
			// after the lock is released to keep the locked section short.
			lock (_taskUpdaterLock)
			{
				result = _resources.UpdateTask(updateTask.project, updateTask.book, updateTask.id, updateTask.action, updateTask.actionArg);
				if (result == null)
					return null;
			}
			return JObject.FromObject(result).ToString();
		}

		/// <summary>
		/// Save or update a task
		/// </summary>
		/// <param name="jsonUpdateTask"><see cref="UpdateTask"/></param>
		[Preserve]
		[JSCallableMethod("Save or update a task", tags = "Project Progress")]
		public void SaveTask([JSON] string jsonUpdateTask)
		{
			var updateTask = JObject.Parse(jsonUpdateTask).ToObject<UpdateTask>();
			// The same lock as UpdateTask, so a cache refresh and save never interleave with a
			// task update.
			lock (_taskUpdaterLock)
			{
				_resources.RefreshTasksAndChecksCaches(updateTask.project, updateTask.book, updateTask.id);
				_resources.SaveTasks(updateTask.project);
			}
		}

		/// <summary>
		/// Return a list of parallel passages based on constraints in request
		/// </summary>
		/// <param name="jsonParallelPassagesRequest"><see cref="ParallelPassagesRequest"/></param>
		/// <returns><see cref="ParallelPassage"/></returns>
		[Preserve]
		[JSCallableMethod("Return a list of parallel passages based on constraints in request", argType = typeof(ParallelPassagesRequest), returnType = typeof(ParallelPassage[]), tags = "Parallel Passages")]
		public string GetParallelPassages([JSON] string jsonParallelPassagesRequest)
		{
			var passagesRequest = JObject.Parse(jsonParallelPassagesRequest).ToObject<ParallelPassagesRequest>();
			// The change listener lets the backend report project writes made while the passages
			// are being read.
			var passages = _resources.GetParallelPassages(passagesRequest, ProjectChangeListener);
			return (passages == null) ? null : JArray.FromObject(passages).ToString();
		}

		/// <summary>
		/// Return a parallel passage with details on parallels
		/// </summary>
		/// <param name="jsonParallelPassageRequest"><see cref="ParallelPassageRequest"/></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return a parallel passage with details on parallels", argType = typeof(ParallelPassageRequest), returns = "xml : string", tags = "Parallel Passages")]
		public string GetParallelPassage([JSON] string jsonParallelPassageRequest)
		{
			var passageRequest = JObject.Parse(jsonParallelPassageRequest).ToObject<ParallelPassageRequest>();
			// Uses the same listener as GetParallelPassages.
			return _resources.GetParallelPassage(passageRequest, ProjectChangeListener);
		}

		/// <summary>
		/// Returns a status string - Unfinished, Outdated, Finished, MissingText, Uncreated, IgnoredBook
		/// </summary>
		/// <param name="jsonSingleParallelPassage"><see cref="SingleParallelPassage"/></param>
		/// <returns><see cref="string"/></returns>
		[Preserve]
		[JSCallableMethod("Returns a status string - Unfinished, Outdated, Finished, MissingText, Uncreated, IgnoredBook", argType = typeof(SingleParallelPassage), tags = "Parallel Passages")]
		public string GetParallelPassageStatus([JSON] string jsonSingleParallelPassage)
		{
			var passage = JObject.Parse(jsonSingleParallelPassage).ToObject<SingleParallelPassage>();
			return _resources.GetParallelPassageStatus(passage);
		}

		/// <summary>
		/// Return a comparison(or diff) of the text from a parallel passage that has previously approved and subsequently updated
		/// </summary>
		/// <param name="jsonSingleParallelPassage"></param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return a comparison(or diff) of the text from a parallel passage that has previously approved and subsequently updated", argType = typeof(SingleParallelPassage), tags = "Parallel Passages")]
		public string GetOutdatedPassageDiff([JSON] string jsonSingleParallelPassage)
		{
			var singleParallelPassage = JObject.Parse(jsonSingleParallelPassage).ToObject<SingleParallelPassage>();
			return _resources.GetOutdatedPassageDiff(singleParallelPassage);
		}

		/// <summary>
		/// Toggle the finished/unfinished status of a parallel passage and return the result
		/// </summary>
		/// <param name="jsonSingleParallelPassage"></param>
		/// <returns>SingleParallelPassage</returns>
		[Preserve]
		[JSCallableMethod("Toggle the finished/unfinished status of a parallel passage and return the result", argType = typeof(SingleParallelPassage), returnType = typeof(SingleParallelPassage), tags = "Parallel Passages")]
		public string ToggleParallelPassageStatus([JSON] string jsonSingleParallelPassage)
		{
			var parallelStatus = JObject.Parse(jsonSingleParallelPassage).ToObject<SingleParallelPassage>();
			return _resources.ToggleParallelPassageStatus(parallelStatus);
		}

		/// <summary>
		/// Return the image associated with the current project
		/// </summary>
		/// <param name="jsonProjectImage"><see cref="ProjectImage"/></param>
		/// <returns><see cref="ProjectImage"/></returns>
		[Preserve]
		[JSCallableMethod("Return the image associated with the current project", argType = typeof(ProjectImage), tags = "Project")]
		public string GetProjectImageUrl([JSON] string jsonProjectImage)
		{
			var projectImage = JObject.Parse(jsonProjectImage).ToObject<ProjectImage>();
			return _resources.GetProjectImageUrl(projectImage.project, projectImage.image);
		}

		/// <summary>
		/// Return image file associated with the current project as a string
		/// </summary>
		/// <param name="jsonProjectImage"><see cref="ProjectImage"/></param>
		/// <returns>content of image file</returns>
		[Preserve]
		[JSCallableMethod("Return image file associated with the current project as a string", argType = typeof(ProjectImage), tags = "Project")]
		public string GetProjectFileContent([JSON] string jsonProjectImage)
		{
			var projectImage = JObject.Parse(jsonProjectImage).ToObject<ProjectImage>();
			return _resources.GetProjectFileContent(projectImage.project, projectImage.image);
		}

		/// <summary>
		/// Return a list of image files associated with a project
		/// </summary>
		/// <param name="project">project name to read figs from.</param>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return a list of image files associated with a project", returnType = typeof(string[]), tags = "Project")]
		public string GetProjectFigures([SimpleData] string project)
		{
			return JArray.FromObject(_resources.GetProjectFigures(project)).ToString();
		}

		/// <summary>
		/// Save an uploaded image into the project image folder
		/// </summary>
		/// <param name="jsonProjectImage"><see cref="ProjectImage"/></param>
		[Preserve]
		[JSCallableMethod("Save an uploaded image into the project image folder", tags = "Project")]
		public void AddProjectFigure([JSON] string jsonProjectImage)
		{
			var projectImage = JObject.Parse(jsonProjectImage).ToObject<ProjectImage>();
			_resources.AddFigureToProject(projectImage.project, projectImage.image);
		}

		/// <summary>
		/// Return the full path of a file in the file system
		/// </summary>
		/// <param name="uri"></param>
		/// <returns>string</returns>
		[Preserve]
		[JSCallableMethod("Return the full path of a file in the file system", tags = "Android")]
		public string LookupFigureFullPath([SimpleData] string uri)
		{
			return _resources.LookupFigureFullPath(uri);
		}

		/// <summary>
		/// Return SLT data for requested chapter
		/// </summary>
		/// <param name="jsonSLTRequest"><see cref="SLTRequest"/></param>
		/// <returns><see cref="SLTData"/></returns>
		[Preserve]
		[JSCallableMethod("Return SLT data for requested chapter", tags = "SLT", argType = typeof(SLTRequest), returnType = typeof(SLTData))]
		public string GetSLTData([JSON] string jsonSLTRequest)
		{
			var request = JObject.Parse(jsonSLTRequest).ToObject<SLTRequest>();
			var output = _resources.GetSLTData(request);
			// A null result is returned as null rather than as JSON.
			return (output == null) ? null : JObject.FromObject(output).ToString();
		}

		/// <summary>
		/// Return a list of available dictionaries
		/// </summary>
		/// <returns></returns>
		[Preserve]
		[JSCallableMethod("Return a list of available dictionaries", returnType = typeof(Project[]), tags = "SLT")]
		public string GetDictionaries()
		{
			return JArray.FromObject(_resources.GetSLTDictionaries()).ToString();
		}

		/// <summary>
		/// Return the content of the requested dictionary
		/// </summary>
		/// <param name="name">Name of the dictionary</param>
		/// <returns><see cref="SLTDictionaryData"/></returns>
		[Preserve]
		[JSCallableMethod("Return the content of the requested dictionary", returnType = typeof(SLTDictionaryData), tags = "SLT")]
		public string GetDictionaryData([SimpleData] string name)
		{
			var result = _resources.GetSLTDictionaryData(name);
			// A missing dictionary returns null.
			return (result == null) ? null : JObject.FromObject(result).ToString();
		}

		/// <summary>
		/// Return the URI of a specified dictionary figure/image file
		/// </summary>
		/// <param name="jsonDictionaryFigure"><see cref="SLTDictionaryFigure"/></param>
		/// <returns><see cref="SLTDictionaryFigureResponse"/></returns>
		[Preserve]
		[JSCallableMethod("Return the URI of a specified dictionary figure/image file", argType = typeof(SLTDictionaryFigure), tags = "SLT")]
		public string GetDictionaryFigurePath([JSON] string jsonDictionaryFigure)
		{
			var request = JObject.Parse(jsonDictionaryFigure).ToObject<SLTDictionaryFigure>();
			return _resources.GetSLTDictionaryFigure(request.dictionary, request.figure);
		}

		#region Marble Service Commands
		/// <summary>
		/// Return list of avaliable Enhanced Resource projects.
		/// </summary>
		/// <returns>List of projects.</returns>
		[Preserve]
		[JSCallableMethod("Return list of avaliable Enhanced Resource projects.",
			returnType = typeof(IEnumerable<Project>),
			tags = "Marble")]
		public string GetEnhancedResourcesList()
		{
			return JArray.FromObject(_resources.GetEnhancedResourceProjects()).ToString();
		}

		/// <summary>
		/// Get token data from a marble project
		/// </summary>
		/// <param name="jsonProjectBookChapterVerse"><see cref="ProjectBookChapterVerse"/></param>
		/// <returns><see cref="MarbleTokenJS"/></returns>
		[Preserve]
		[JSCallableMethod("Get token data from a marble project", tags = "Marble",
			argType = typeof(ProjectBookChapterVerse),
			returnType = typeof(MarbleTokenJS[]))]
		public string GetMarbleTokens([JSON] string jsonProjectBookChapterVerse)
		{
			var request = JObject.Parse(jsonProjectBookChapterVerse).ToObject<ProjectBookChapterVerse>();
			var tokens = _resources.GetMarbleTokens(request.project, request.book, request.chapter, request.verse);
			// Null tokens give null rather than an empty array.
			return tokens == null ? null : JArray.FromObject(tokens).ToString();
		}

		/// <summary>
		/// Look up a Lexical Entry from dbkey
		/// </summary>
		/// <param name="dbkey">Primary key used to lookup entry.</param>
		/// <returns><see cref="MarbleLexicalEntryJS"/></returns>
		[Preserve]
		[JSCallableMethod("Look up a Lexical Entry from dbkey", tags = "Marble", returnType = typeof(MarbleLexicalEntryJS))]
		public string GetMarbleLexicalEntry([SimpleData] string dbkey)
		{
			var entry = _resources.GetMarbleLexicalEntry(dbkey);
			// A missing entry returns null.
			return entry == null ? null : JObject.FromObject(entry).ToString();
		}

		/// <summary>
		/// Find Source Word using an encoded 14 digit verse ref string from a lexical entry
		/// </summary>
		/// <param name="verseRefString">encoded 14 digit verse ref string from a lexical entry</param>
		/// <returns><see cref="MarbleSourceWord"/></returns>
		[Preserve]
		[JSCallableMethod("Find Source Word using an encoded 14 digit verse ref string from a lexical entry",
			tags = "Marble",
			returnType = typeof(MarbleSourceWord))]
		public string FindMarbleSourceWord([SimpleData] string verseRefString)
		{
			var word = _resources.FindMarbleSourceWord(verseRefString);
			// A word that is not found returns null.
			return (word == null) ? null : JObject.FromObject(word).ToString();
		}

		/// <summary>
		/// Find a Marble token using an encoded 14 digit verse ref string from a lexical entry
		/// </summary>
		/// <param name="jsonMarbleWordRef"><see cref="MarbleWordRef"/></param>
		/// <returns><see cref="MarbleTokenJS"/></returns>
		[Preserve]
		[JSCallableMethod("Find a Marble token using an encoded 14 digit verse ref string from a lexical entry",
			tags = "Marble",
			argType = typeof(MarbleWordRef),
			returnType = typeof(MarbleTokenJS))]
		public string FindMarbleToken([JSON] string jsonMarbleWordRef)
		{
			var request = JObject.Parse(jsonMarbleWordRef).ToObject<MarbleWordRef>();
			// A token that is not found is returned as null rather than as JSON.
			var token = _resources.FindMarbleToken(request.project, request.wordRef);
			return token == null ? null : JObject.FromObject(token).ToString();
		}

		/// <summary>
		/// Get Marble Semantic Domain
		/// </summary>
		/// <param name="jsonMarbleBookDomain"><see cref="MarbleBookDomain"/></param>
		/// <returns><see cref="MarbleSemanticLexicalDomainJS"/></returns>
		[Preserve]
		[JSCallableMethod("Get Marble Semantic Domain", tags = "Marble",
			argType = typeof(MarbleBookDomain),
			returnType = typeof(MarbleSemanticLexicalDomainJS))]
		public string GetMarbleSemanticDomain([JSON] string jsonMarbleBookDomain)
		{
			var request = JObject.Parse(jsonMarbleBookDomain).ToObject<MarbleBookDomain>();
			var domain = _resources.GetMarbleSemanticDomain(request.book, request.domainId);
			// A missing domain returns null.
			return domain == null ? null : JObject.FromObject(domain).ToString();
		}

		/// <summary>
		/// Return all domain entries from domainId
		/// </summary>
		/// <param name="jsonMarbleBookDomain"><see cref="MarbleBookDomain"/></param>
		/// <returns><see cref="MarbleSelectedSenseJS"/></returns>
		[Preserve]
		[JSCallableMethod("Return all domain entries from domainId", tags = "Marble",
			argType = typeof(MarbleBookDomain),
			returnType = typeof(MarbleSelectedSenseJS[]))]
		public string FindMarbleDomainEntries([JSON] string jsonMarbleBookDomain)
		{
			var request = JObject.Parse(jsonMarbleBookDomain).ToObject<MarbleBookDomain>();
			// ToObject returns null when the JSON is the literal null, which is why this check is
			// here.
			if (request == null)
				return null;
			var entries = _resources.FindMarbleDomainEntries(request.book, request.domainId, request.languageCode);
			// Formatting.None produces compact JSON with no indentation.
			return entries == null ? null : JArray.FromObject(entries).ToString(Newtonsoft.Json.Formatting.None);
		}
		#endregion

		/// <summary>
		/// Signal backend to close connection
		/// </summary>
		[Preserve]
		[JSCallableMethod("Signal backend to close connection", tags = "Shutdown, Handshake Synchronization")]
		public void CloseConnection()
		{
			_resources.CloseConnection();
		}

		/// <summary>
		/// Check if specified book is in the project plan completed stage.
		/// </summary>
		/// <param name="jsonProjectBook"><see cref="ProjectBookChapterView"/></param>
		/// <returns>true if specified book is in the completed stage.</returns>
		[Preserve]
		[JSCallableMethod("Check if specified book is in the project plan completed stage.",
			argType = typeof(ProjectBookChapterView))]
		public bool IsBookInCompletedStage([JSON] string jsonProjectBook)
		{
			var request = JObject.Parse(jsonProjectBook).ToObject<ProjectBookChapterView>();
			// Uses the same read-only lock state as GetBooks.
			return _resources.IsBookInCompletedStage(request.project, request.book, _app.ReadOnlyLockState);
		}

		/// <summary>
		/// Return JSON description of this API.
		/// </summary>
		/// <returns><see cref="ApiDescription"/></returns>
		[Preserve]
		[JSCallableMethod("Return JSON description of this API.", returnType = typeof(IEnumerable<ApiDescription>))]
		public new string ToString()
		{
			// Declared with new rather than override, so only calls made through a CSharpObject
			// reference get the API description. Calls through object still use the base ToString.
			return JArray.FromObject(JSInteropsGenerator.GetJSCallableMethodAttributes<CSharpObject>()).ToString();
		}
		#endregion
		#region callable commands made available to interal package
		/// <summary>
		/// Frontend hybrid webview instance.
		/// </summary>
		private IHybridWebView _webView = null;

		/// <summary>
		/// Provides access to methods to access various views and options.
		/// </summary>
		private readonly IContent _resources;

		/// <summary>
		/// Stores reference back to App object.
		/// </summary>
		private readonly IApp _app;

		/// <summary>
		/// Run a javascript string in a hybrid web view.
		/// </summary>
		/// <param name="js"></param>
		public void RunJavascript(string js)
		{
			_webView.RunJavascript(js);
		}

		/// <summary>
		/// Send callback for project changed event.
		/// This should be connected to CSharp. onProjectChanged in
		/// JavaScript.
		/// </summary>
		/// <param name="projectName">The name of the project that changed.</param>
		/// <param name="writeScope">The scope of the write action, like the book+chapter text was written to.</param>
		public void EmitProjectChanged(string projectName, string writeScope = null)
		{
			// Goes through the same notifier as saves, so panes in a save bracket are handled the
			// same way.
			_projectChangedNotifier.EmitProjectChanged(projectName, writeScope);
		}

		/// <summary>
		/// Utility class for invoking external change listeners.
		/// </summary>
		private ProjectChangedNotifier _projectChangedNotifier = null;

		/// <summary>
		/// Member names are sent lowercased by DisplayUIAlert, so renaming a member changes the
		/// value JavaScript receives.
		/// </summary>
		public enum AlertSeverity
		{
			Success,
			Info,
			Warning,
			Error
		}

		/// <summary>
		/// Callback method for C# android back button code
		/// </summary>
		public void BackButtonPressed()
		{
			_webView.RunJavascript("window.backButtonPressed()");
			// The trace is flushed after the back press is forwarded to JavaScript.
			_resources.TraceFlush();
		}

		/// <summary>
		/// Callback method for C# to display a popup from the backend.
		/// </summary>
		public void DisplayUIAlert(string title, string message, AlertSeverity severity)
		{
			// The severity name is lowercased, so AlertSeverity.Warning reaches JavaScript as
			// "warning". Newtonsoft escapes the title and message inside the object literal.
			var args = JObject.FromObject(new { title = title, message = message, severity = severity.ToString().ToLower() }).ToString();
			_webView.RunJavascript("window.displayAlert(" + args + ")");
		}

		/// <summary>
		/// Write to the system clipboard until it's applied to the user's webview again.
		/// </summary>
		/// <param name="text"></param>
		public void WriteToClipboard(string text)
		{
			// JsonConvert.ToString turns the text into a quoted JavaScript string literal. The
			// write happens only when the document has focus, and any script error is caught in
			// JavaScript.
			_webView.RunJavascript("try { window.focus(); document.hasFocus() && navigator.clipboard.writeText(" + JsonConvert.ToString(text) + "); } catch {}");
		}

		/// <summary>
		/// Used to run function on main UI thread.
		/// </summary>
		internal Action<Action> BeginInvokeOnMainThread { private get; set; } = a => Xamarin.Forms.Device.BeginInvokeOnMainThread(a);
		#endregion

		#region after react/js renders started/after setupParatext is done
		/// <summary>
		/// Send data and html to javascript/React
		/// This is only sent once per application start and should happen as soon as the UI is up and running.
		/// </summary>
		private void ReadyInternal()
		{
			// The state updates and the height refresh run on the main thread because they drive
			// the web view.
			BeginInvokeOnMainThread(() =>
			{
				SendRegInfoToUI();
				RefreshAppInfo();
				// Same update as UpdateNumberOfProjectsMeta, done inline on the main thread.
				State.ProjectMeta = _resources.GetProjectMeta();
				State.UpdateWebState(State.StateType.ProjectMeta);
				_webView.RefreshHeight();
			});
		}

		/// <summary>
		/// Perform initialization actions that must only be run *after* setupparatext is called/is done.
		/// </summary>
		private void AfterAllParatextSetup()
		{
			BeginInvokeOnMainThread(() =>
			{
				var globalState = _resources.GlobalState;
				// The flag is cleared once startup completes.
				if (globalState.osKilledApp)
					globalState.osKilledApp = false;
				State.UpdateWebState(State.StateType.DarkMode);
				// Sends a hide through the counter once setup is done. Because of the clamp this
				// leaves the count at zero if nothing was shown, or one lower if something was.
				SetModalDialogShown(false);
				// Signals JavaScript last, after the dark-mode state has been sent and the modal
				// count reset.
				_webView.RunJavascript("window.readyDone();");
			});
		}
		#endregion

		#region initialize

		/// <summary>
		/// Update the texts that the webview displays for the about page.
		/// </summary>
		private void SendRegInfoToUI()
		{
			// Used both at startup and after a registration change.
			State.RegistrationDetails = _resources.GetRegisteredUser();
			State.UpdateWebState(State.StateType.UserInfo);
		}
		#endregion
	}
}
