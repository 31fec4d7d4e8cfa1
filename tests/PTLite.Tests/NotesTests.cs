/*
 * Drives the launcher's note, user and permission actions on the four projects MakeProjects
 * writes, and checks both the answers and the files the actions change on disk. Each test starts a
 * fresh session, so no change carries over to another test. Chapter renders a GEN chapter as
 * formatted HTML with annotations, where note anchors, consultant notes and derived translation
 * status show up as data-annot-id spans. Only the second J11 test gives the device user a
 * registration name, by writing ParatextDataSettings.json before the launcher starts.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PTLite.Tests
{
	/// <summary>J10-J16 through the launcher: permissions, users, notes, tags, consultant notes and derived translation status.</summary>
	[Collection("Launcher")]
	public class NotesTests
	{
		const string Genesis = "\\id GEN\n\\c 1\n\\p\n\\v 1 In the beginning God created the heavens and the earth.\n\\v 2 The earth was formless and empty.\n" +
			"\\c 2\n\\p\n\\v 1 The heavens were finished.\n\\v 2 God rested.\n";

		/// <summary>
		/// Every project uses the 41MAT form with no prefix and a .SFM suffix, so its Genesis file
		/// is 01GEN.SFM.
		/// </summary>
		static string Settings(string name, string more = "") =>
			$"<ScriptureText><Name>{name}</Name>{more}<Naming PrePart=\"\" PostPart=\".SFM\" BookNameForm=\"41MAT\" /></ScriptureText>";

		/// <summary>
		/// WEB with users (an administrator, a translator of MAT); ENG whose notes file holds two threads; WBT, a back translation of
		/// ENG with GEN 1:2 and 2:2 untranslated; CN, consultant notes on ENG.
		/// </summary>
		static void MakeProjects(string deviceDir)
		{
			LauncherSession.MakeProject(deviceDir, "WEB", Settings("WEB"), ("01GEN.SFM", Genesis), ("41MAT.SFM", "\\id MAT\n\\c 1\n\\p\n\\v 1 The book.\n"),
				("ProjectUsers.xml", "<ProjectUsers><User Name=\"Anna\" Role=\"Administrator\" /><User Name=\"Ben\" Role=\"Translator\"><Book Id=\"MAT\" /></User></ProjectUsers>"));
			LauncherSession.MakeProject(deviceDir, "ENG", Settings("ENG"), ("01GEN.SFM", Genesis), ("Notes_Anna.xml", "<Notes>" +
				"<Comment Thread=\"t1\" User=\"Anna\" Date=\"2024-05-01T10:00:00Z\" VerseRef=\"GEN 1:1\" SelectedText=\"beginning\" StartPosition=\"12\" " +
				"ContextBefore=\"In the \" ContextAfter=\" God\" Status=\"todo\" Tags=\"1\"><Contents>Which word?</Contents></Comment>" +
				"<Comment Thread=\"t2\" User=\"Anna\" Date=\"2024-05-02T10:00:00Z\" VerseRef=\"GEN 2:1\" StartPosition=\"0\" Status=\"resolved\"><Contents>Done.</Contents></Comment></Notes>"));
			LauncherSession.MakeProject(deviceDir, "WBT", Settings("WBT", "<TranslationInfo>BackTranslation:ENG:</TranslationInfo>"),
				("01GEN.SFM", Genesis.Replace("formless and empty.", "").Replace("God rested.", "")));
			LauncherSession.MakeProject(deviceDir, "CN", Settings("CN", "<TranslationInfo>ConsultantNotes:ENG:</TranslationInfo>"), ("Notes_Carl.xml",
				"<Notes><Comment Thread=\"c1\" User=\"Carl\" Date=\"2024-06-01T10:00:00Z\" VerseRef=\"GEN 1:2\" StartPosition=\"0\"><Contents>Consultant.</Contents></Comment></Notes>"));
		}

		/// <summary>
		/// Asks for the Formatted view with includeAnnotations on and returns only the html field
		/// of the answer.
		/// </summary>
		static string Chapter(LauncherSession session, string project, string chapter) => (string)JObject.Parse(session.Call("getHtmlChapter", "",
			$"{{\"project\":\"{project}\",\"book\":\"GEN\",\"chapter\":\"{chapter}\",\"projectViewType\":\"Formatted\",\"includeAnnotations\":true}}"))["html"];

		[Fact]
		public void J10_CanEdit_ForTheCurrentUser_WhoIsNoUserOfAProjectWithUsers()
		{
			using (var session = new LauncherSession(MakeProjects))
			{
				// WEB has a users file without the device user, so nothing there is editable, not
				// even MAT given to Ben; ENG has no users file and restricts no one.
				Assert.Equal("False", session.Call("canEdit", "", "{\"project\":\"WEB\",\"book\":\"MAT\",\"chapter\":\"1\"}"));
				Assert.Equal("False", session.Call("canSaveChapter", "", "{\"project\":\"WEB\",\"book\":\"GEN\",\"chapter\":\"1\"}"));
				Assert.Equal("False", session.Call("canEditRenderings", "WEB"));
				Assert.Equal("True", session.Call("canEdit", "", "{\"project\":\"ENG\",\"book\":\"GEN\",\"chapter\":\"1\"}"));
				Assert.Equal("True", session.Call("canEdit", "", "{\"project\":\"ENG\",\"permissionType\":\"Passages\"}"));
			}
		}

		[Fact]
		public void J11_UsersAreAddedChangedAndRemoved_InTheUsersFile()
		{
			using (var session = new LauncherSession(MakeProjects))
			{
				string usersFile = Path.Combine(session.ProjectsDir, "WEB", "ProjectUsers.xml");
				// A new user gets UnformattedView in the file; adding the same user again still
				// succeeds, with a message instead of null.
				Assert.Null(session.Call("addUserToProject", "", "{\"project\":\"WEB\",\"user\":\"Cleo\"}"));
				Assert.Contains("<Permission Type=\"UnformattedView\" />", File.ReadAllText(usersFile));
				Assert.Equal("Cleo is already a user of WEB", session.Call("addUserToProject", "", "{\"project\":\"WEB\",\"user\":\"Cleo\"}"));
				session.Call("setUserPermissions", "", "{\"project\":\"WEB\",\"permissions\":[{\"regName\":\"Cleo\",\"role\":\"Translator\"," +
					"\"editableBooks\":\"GEN[1-2] MAT\",\"otherPermissions\":[\"Spellings\"]}]}");
				session.Call("changeUserRole", "", "{\"project\":\"WEB\",\"user\":\"Cleo\",\"role\":\"Consultant\"}");
				JArray users = JArray.Parse(session.Call("getUserPermissions", "WEB"));
				Assert.Equal(new[] { "Anna", "Ben", "Cleo" }, users.Select(u => (string)u["regName"]));
				// Anna is Administrator with no Book elements, yet her editable books come back as
				// the books the project has, GEN and MAT, each followed by a space.
				Assert.Equal("GEN MAT ", (string)users[0]["editableBooks"]);
				Assert.Equal("MAT ", (string)users[1]["editableBooks"]);
				Assert.Equal("Consultant", (string)users[2]["role"]);
				// The role change keeps the books and permissions set just before it.
				Assert.Equal("GEN[1-2] MAT ", (string)users[2]["editableBooks"]);
				Assert.Equal(new[] { "Spellings" }, users[2]["otherPermissions"].Select(p => (string)p));
				Assert.Contains("Cleo", File.ReadAllText(usersFile));
				session.Call("removeUserFromProject", "", "{\"project\":\"WEB\",\"user\":\"Cleo\"}");
				Assert.DoesNotContain("Cleo", File.ReadAllText(usersFile));
				// Removing a user who isn't there goes to the fail callback, unlike the duplicate
				// add above.
				Assert.Contains("Cleo is not a user of WEB", session.CallFailing("removeUserFromProject", "", "{\"project\":\"WEB\",\"user\":\"Cleo\"}"));
				Assert.Contains("UnformattedView", session.Call("getAllOtherPermissions"));
			}
		}

		[Fact]
		public void J11_TheDevicesUserIsAdministratorOfTheProjectWhoseUsersFileSaysSo()
		{
			using (var session = new LauncherSession(device =>
			{
				MakeProjects(device);
				Directory.CreateDirectory(Path.Combine(device, "files", "settings"));
				// The registration name in the device settings makes the device user Anna,
				// Administrator in WEB's users file; ENG has no users file, so there she is no
				// administrator.
				File.WriteAllText(Path.Combine(device, "files", "settings", "ParatextDataSettings.json"), "{\"RegistrationName\":\"Anna\"}");
			}))
			{
				Assert.True((bool)JObject.Parse(session.Call("getProjectSettings", null, "{\"project\":\"WEB\"}"))["amAdministrator"]);
				Assert.False((bool)JObject.Parse(session.Call("getProjectSettings", null, "{\"project\":\"ENG\"}"))["amAdministrator"]);
			}
		}

		[Fact]
		public void J12_NotesListWithVerseTextAndStatus_FoundByTheirAnnotationIdAndMarkedRead()
		{
			using (var session = new LauncherSession(MakeProjects))
			{
				JArray notes = JArray.Parse(session.Call("getNotesList", "", "{\"projects\":[\"ENG\"],\"locationFilter\":\"AllBooks\"}"));
				// Each note shows its verse, selected text, first comment and resolved flag; t2
				// has no SelectedText, hence the double space, and its resolved status gives True.
				Assert.Equal(new[] { "GEN 1:1 beginning Which word? False", "GEN 2:1  Done. True" }, notes.Select(n =>
					$"{n["verseRef"]} {n["selectedText"]} {n["comments"][0]["formattedHtml"]} {n["isResolved"]}"));
				Assert.Single(JArray.Parse(session.Call("getNotesList", "", "{\"projects\":[\"ENG\"],\"book\":\"GEN\",\"chapter\":\"1\",\"filter\":\"UnresolvedNotes\"}")));
				Assert.Null(session.Call("getProjectComment", "", "{\"project\":\"ENG\",\"id\":\"none\"}"));

				string html = Chapter(session, "ENG", "1");
				// Tag 1 of t1 shows as the flag icon, and c1 from the consultant-notes project CN
				// appears on ENG's page too.
				Assert.Contains("data-annot-id=\"t1\" data-icon=\"flag\">beginning</span>", html);
				Assert.Contains("data-annot-id=\"c1\"", html);
				var note = JObject.Parse(session.Call("getCommentFromAnnotationId", "", "{\"project\":\"ENG\",\"id\":\"t1\"}"));
				Assert.False((bool)note["read"]);
				session.Call("markThreadRead", "", "{\"project\":\"ENG\",\"threadId\":\"t1\"}");
				Assert.True((bool)JObject.Parse(session.Call("getProjectComment", "", "{\"project\":\"ENG\",\"id\":\"t1\"}"))["read"]);
				Assert.Equal("False", session.Call("hasConflictNoteVerseChanged", "", "{\"project\":\"ENG\",\"threadId\":\"t1\"}"));
				Assert.Equal("True", session.Call("isNoteOnlyProject", "CN"));
				Assert.Equal("False", session.Call("isNoteOnlyProject", "ENG"));
			}
		}

		[Fact]
		public void J13_ANoteOnASelection_RepliedResolvedAndReopened_ReviewersReplyUnderTheirName()
		{
			using (var session = new LauncherSession(MakeProjects))
			{
				Assert.Equal("True", session.Call("canInsertNote", "ENG"));
				var note = JObject.Parse(session.Call("createNewNote", "", "{\"project\":\"ENG\",\"book\":\"GEN\",\"chapter\":\"1\"," +
					"\"htmlBefore\":\"<span data-verse=\\\"2\\\">2</span>The earth was \",\"textBefore\":\"2The earth was \",\"textSelection\":\"formless\",\"textAfter\":\" and\"}"));
				Assert.Equal("GEN 1:2 formless", $"{note["verseRef"]} {note["selectedText"]}");
				string notesFile = Path.Combine(session.ProjectsDir, "ENG", "Notes.xml");
				// Replaces the note's comments and resolved flag and sends the note back with the
				// action as simple data; the answers below match the resolved flag sent.
				string Update(string action, string comments, bool resolved = false)
				{
					note["comments"] = JArray.Parse(comments);
					note["isResolved"] = resolved;
					return session.Call("updateComment", action, note.ToString());
				}
				// A comment of only whitespace is not saved, so no notes file exists yet.
				Assert.Equal("False", Update("", "[{\"formattedHtml\":\" \"}]"));
				Assert.False(File.Exists(notesFile));
				Assert.Equal("False", Update("", "[{\"formattedHtml\":\"Right word?\"}]"));
				Assert.Contains("Right word?", File.ReadAllText(notesFile));
				Assert.Equal("False", Update("", "[{\"formattedHtml\":\"Right word?\",\"date\":\"then\"},{\"formattedHtml\":\"Yes.\"}]"));
				Assert.Equal("True", Update("resolve", "[]", true));
				Assert.Equal("False", Update("", "[]"));
				note = JObject.Parse(session.Call("getProjectComment", "", $"{{\"project\":\"ENG\",\"id\":\"{note["threadId"]}\"}}"));
				// Resolving and reopening each added a comment with empty text after the two
				// replies, and the thread ends unresolved.
				Assert.Equal(new[] { "Right word?", "Yes.", "", "" }, note["comments"].Select(c => (string)c["formattedHtml"]));
				Assert.False((bool)note["isResolved"]);

				// In review mode the reply goes to a notes file named after the reviewer, and
				// afterwards the thread is not found by its annotation id.
				session.Call("updateReviewMode", "", "{\"enabled\":true,\"reviewersName\":\"Rita\"}");
				Update("", "[{\"formattedHtml\":\"Reviewed.\"}]");
				Assert.Contains("Reviewed.", File.ReadAllText(Path.Combine(session.ProjectsDir, "ENG", "Notes_Rita.xml")));
				Assert.Null(session.Call("getCommentFromAnnotationId", "", $"{{\"project\":\"ENG\",\"id\":\"{note["threadId"]}\"}}"));
				session.WaitFor("window.views.emitProjectChanged('ENG'");
			}
		}

		[Fact]
		public void J13_ANoteStaysOnItsSelection_WhenTheVerseChangesAroundIt()
		{
			using (var session = new LauncherSession(MakeProjects))
			{
				var note = JObject.Parse(session.Call("createNewNote", "", "{\"project\":\"ENG\",\"book\":\"GEN\",\"chapter\":\"1\"," +
					"\"htmlBefore\":\"<span data-verse=\\\"2\\\">2</span>\",\"textBefore\":\"was \",\"textSelection\":\"empty\",\"textAfter\":\".\"}"));
				note["comments"] = JArray.Parse("[{\"formattedHtml\":\"Empty?\"}]");
				session.Call("updateComment", "", note.ToString());
				// The verse is rewritten on disk so that empty occurs twice; the span lands on the
				// second one, which, like the selection, is followed by a full stop, and the note
				// reports that its verse changed.
				File.WriteAllText(Path.Combine(session.ProjectsDir, "ENG", "01GEN.SFM"), Genesis.Replace("was formless", "was then empty, formless"));
				Assert.Contains($"empty, formless and <span class=\"annot note\" data-annot-id=\"{note["threadId"]}\"", Chapter(session, "ENG", "1"));
				Assert.Equal("True", session.Call("hasConflictNoteVerseChanged", "", $"{{\"project\":\"ENG\",\"threadId\":\"{note["threadId"]}\"}}"));
			}
		}

		[Fact]
		public void J14_TagsListed_ANewTagSavedWithTheNextId()
		{
			using (var session = new LauncherSession(MakeProjects))
			{
				Assert.Equal(new[] { "check", "flag", "question" }, JArray.Parse(session.Call("getAllNoteTagIcons", "ENG")).Select(i => (string)i));
				// Id 0 asks for a new tag, which is stored with id 2, after the existing tag 1;
				// includeConflict adds the conflict tag with id -1 and no icon.
				session.Call("saveProjectTags", "ENG", "[{\"id\":0,\"name\":\"Question\",\"tagIcon\":\"question\",\"creatorResolve\":true}]");
				JArray tags = JArray.Parse(session.Call("getProjectTagsList", "", "{\"projects\":[\"ENG\"],\"includeConflict\":true}"));
				Assert.Equal(new[] { "1 To do flag", "2 Question question", "-1 Conflict " }, tags.Select(t => $"{t["id"]} {t["name"]} {t["tagIcon"]}"));
			}
		}

		[Fact]
		public void J15_ConsultantNotesShownWithTheirProject_UntilTurnedOff()
		{
			using (var session = new LauncherSession(MakeProjects))
			{
				// CN is listed as enabled for ENG before any setting is saved.
				Assert.Equal("[{\"project\":\"CN\",\"enabled\":true}]", JArray.Parse(session.Call("getConsultantNotesProjectsStateForProject", "ENG")).ToString(Newtonsoft.Json.Formatting.None));
				session.Call("setConsultantNotesProjectsStateForProject", "ENG", "[{\"project\":\"CN\",\"enabled\":false}]");
				Assert.Equal("[{\"project\":\"CN\",\"enabled\":false}]", JArray.Parse(session.Call("getConsultantNotesProjectsStateForProject", "ENG")).ToString(Newtonsoft.Json.Formatting.None));
				// Once turned off, CN's note c1 leaves ENG's page, and CN is not listed among the
				// projects.
				Assert.DoesNotContain("data-annot-id=\"c1\"", Chapter(session, "ENG", "1"));
				Assert.DoesNotContain("\"CN\"", session.Call("getProjects", "", "{\"includeResources\":false}"));
			}
		}

		[Fact]
		public void J16_UnfinishedVersesFoundAcrossChapters_AClickOnTheirStatusMarksThemFinished()
		{
			using (var session = new LauncherSession(MakeProjects))
			{
				// Asks for the next or previous unfinished verse of WBT from a position and
				// reduces the answer to chapter:verse, or null when none is found.
				string Unfinished(string direction, string chapter, string verse)
				{
					string found = session.Call($"get{direction}UnfinishedVerse", "", $"{{\"project\":\"WBT\",\"book\":\"GEN\",\"chapter\":\"{chapter}\",\"verse\":\"{verse}\"}}");
					return found == null ? null : $"{JObject.Parse(found)["chapter"]}:{JObject.Parse(found)["verse"]}";
				}
				// At first even GEN 1:1 counts as unfinished; clicking the derived status
				// annotations of 1:1 and 2:1 marks them finished, leaving only the emptied verses
				// 1:2 and 2:2.
				Assert.Equal("1:1", Unfinished("Next", "1", "0"));
				Assert.Contains("data-annot-id=\"derived:GEN 1:1\" data-icon=\"", Chapter(session, "WBT", "1"));
				Assert.Equal("Unfinished", (string)JObject.Parse(session.Call("getTranslationStatusFromAnnotationId", "", "{\"project\":\"WBT\",\"id\":\"derived:GEN 1:2\"}"))["status"]);
				foreach (string verse in new[] { "1:1", "2:1" })
					session.Call("clickOnAnnotation", "", $"{{\"project\":\"WBT\",\"id\":\"derived:GEN {verse}\"}}");
				Assert.Equal("Finished", (string)JObject.Parse(session.Call("getTranslationStatusFromAnnotationId", "", "{\"project\":\"WBT\",\"id\":\"derived:GEN 2:1\"}"))["status"]);
				// Searches run across chapters in both directions and skip the starting verse:
				// from 1:2 the next is 2:2, from 2:2 the previous is 1:2, and nothing lies before
				// 1:2 or after 2:2.
				Assert.Equal("1:2", Unfinished("Next", "1", "1"));
				Assert.Equal("2:2", Unfinished("Next", "1", "2"));
				Assert.Equal("1:2", Unfinished("Prev", "2", "2"));
				Assert.Null(Unfinished("Prev", "1", "2"));
				Assert.Null(Unfinished("Next", "2", "2"));
				// ENG, which has no TranslationInfo, answers null.
				Assert.Null(session.Call("getNextUnfinishedVerse", "", "{\"project\":\"ENG\",\"book\":\"GEN\",\"chapter\":\"1\",\"verse\":\"1\"}"));
				// Saving the rendered page back leaves the file as it was, so the status
				// annotations in the HTML don't end up in the text.
				session.Call("saveContentHtml", Chapter(session, "WBT", "1"), "{\"project\":\"WBT\",\"book\":\"GEN\",\"chapter\":\"1\",\"view\":\"Formatted\"}");
				Assert.Equal(Genesis.Replace("formless and empty.", "").Replace("God rested.", ""), File.ReadAllText(Path.Combine(session.ProjectsDir, "WBT", "01GEN.SFM")));
			}
		}
	}
}
