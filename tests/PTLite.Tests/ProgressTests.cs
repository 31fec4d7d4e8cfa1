/*
 * Drives the launcher's command calls for parallel passages and project progress on a generated
 * project holding Matthew 3, Mark 1 and Luke 3. The first test follows one passage from its texts
 * through finished, outdated and finished again. The others load a two-stage plan and check task
 * lists, book navigation, task updates written to the plan file, stage completion and review mode.
 * MakeSynoptic writes the project files that each LauncherSession starts from.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Paratext.ParallelPassages;
using SharedNonPortableTests.ParallelPassages;
using Xunit;

namespace PTLite.Tests
{
	[Collection("Launcher")]
	public class ProgressTests
	{
		/// <summary>A project with Matthew 3, Mark 1 and Luke 3 (a few verses of each, Synoptic passages among them; Mark has one
		/// chapter), with its plan when given.</summary>
		internal static void MakeSynoptic(string deviceDir, string name, string plan = null)
		{
			// Each entry pairs a file name with its text. The versification gives Matthew 3
			// seventeen verses and Mark 1 eleven, while the books hold only verses 1 and 3 of
			// Matthew and verses 3 and 4 of Mark and Luke.
			var files = new[]
			{
				("custom.vrs", "MAT 1:1 2:1 3:17\nMRK 1:11\nLUK 1:1 2:1 3:22\n"),
				($"41MAT{name}.SFM", "\\id MAT\n\\c 3\n\\p\n\\v 1 In those days John the Baptist came, preaching in the wilderness.\n\\v 3 This is he who was spoken of by Isaiah.\n"),
				($"42MRK{name}.SFM", "\\id MRK\n\\c 1\n\\p\n\\v 3 The voice of one crying in the wilderness.\n\\v 4 John the Baptist came in the wilderness.\n"),
				($"43LUK{name}.SFM", "\\id LUK\n\\c 3\n\\p\n\\v 3 He came preaching a baptism of repentance.\n\\v 4 As it is written in Isaiah.\n"),
				("ProjectProgress.xml", plan ?? "<ProjectProgress />"),
			};
			LauncherSession.MakeProject(deviceDir, name, $"<ScriptureText><Name>{name}</Name><LanguageIsoCode>en:::</LanguageIsoCode><Versification>4</Versification>" +
				$"<Naming PrePart=\"\" PostPart=\"{name}.SFM\" BookNameForm=\"41MAT\" /></ScriptureText>", files);
		}

		[Fact]
		public void J28_APassageComesBackWithItsTexts_FinishedThenOutdatedWithTheDifference_ThenToggledBack()
		{
			using (var session = new LauncherSession(d => MakeSynoptic(d, "PPA")))
			{
				JArray passages = JArray.Parse(session.Call("getParallelPassages", "", "{\"project\": \"PPA\", \"book\": \"MAT\", \"chapter\": \"3\"}"));
				Assert.Equal(new[] { "MAT 3:1", "MAT 3:3", "MAT 3:16" }, passages.Select(p => (string)p["reference"]));
				// The passage sent in later calls is the library's own MAT 3:1 passage, converted
				// and serialized to JSON.
				string passage = JsonConvert.SerializeObject(ParallelPassageAccessor.GetAllPassages().Single(p => p.Reference.ToString() == "MAT 3:1").FromSLTParallelPassage());
				string single = "{\"project\": \"PPA\", \"passage\": " + passage + "}";
				string Status() => session.Call("getParallelPassageStatus", "", single);

				string xml = session.Call("getParallelPassage", "", "{\"projects\": [\"PPA\"], \"passage\": " + passage + "}");
				Assert.Contains("verse=\"MRK 1:4\"", xml);
				// Baptist appears in Matthew 3:1 and Mark 1:4 alike and is Exact. Repentance,
				// found only in Luke 3:3, is None.
				Assert.Contains("<ParallelWord word=\"Baptist\" degree=\"Exact\" punct=\" \" />", xml);
				Assert.Contains("<ParallelWord word=\"repentance\" degree=\"None\" punct=\".\" />", xml);
				Assert.Equal("Unfinished", Status());

				session.Call("toggleParallelPassageStatus", "", single);
				Assert.Equal("Finished", Status());
				// Saving verse 1 without "the Baptist" and the rest, after the passage was
				// finished, makes it outdated. The diff then returns the finished text against the
				// saved one.
				session.Call("saveProjectVerseUsfm", "\\v 1 In those days John came.\n", "{\"project\": \"PPA\", \"book\": \"MAT\", \"chapter\": \"3\", \"verse\": \"1\"}");
				Assert.Equal("Outdated", Status());
				JObject diff = JObject.Parse(session.Call("getOutdatedPassageDiff", "", single));
				Assert.Equal(("In those days John the Baptist came, preaching in the wilderness.", "In those days John came."), ((string)diff["previous"], (string)diff["current"]));
				Assert.Single(JArray.Parse(session.Call("getParallelPassages", "", "{\"project\": \"PPA\", \"book\": \"MAT\", \"passageStatusFilter\": \"Outdated\"}")));

				// Toggling an outdated passage gives Finished again, not Unfinished.
				session.Call("toggleParallelPassageStatus", "", single);
				Assert.Equal("Finished", Status());
				// Matthew 3:2 has no text in the project, so its passage has no status at all.
				Assert.Null(session.Call("getParallelPassageStatus", "", "{\"project\": \"PPA\", \"passage\": {\"reference\": \"MAT 3:2\", \"verses\": [\"MAT 3:2\", \"MRK 1:2\"]}}"));
			}
		}

		/// <summary>
		/// Drafting is by chapter for Matthew (40) and Mark (41). The team check is by book, for
		/// Mark only, and opens once the draft stage is complete.
		/// </summary>
		const string Plan = "<ProjectProgress PlannedBooks=\"MAT MRK LUK\">" +
			"<Stage Id=\"draft\" Name=\"Drafting\"><Task Id=\"draft\" Name=\"Draft\" Type=\"ManualByChapter\"><Book Num=\"40\"><Assign User=\"\" /></Book>" +
			"<Book Num=\"41\"><Assign User=\"\" /></Book></Task></Stage>" +
			"<Stage Id=\"check\" Name=\"Team check\"><Task Id=\"team\" Name=\"Team check\" Type=\"ManualByBook\" Availability=\"WhenStageIsComplete\" " +
			"PrerequisiteStageId=\"draft\"><Book Num=\"41\"><Assign User=\"\" /></Book></Task></Stage></ProjectProgress>";

		[Fact]
		public void J29_StagesMyTasksAndBooksWithTasks_ATaskUpdatedAndSaved_ABookCompleteAtAStage_ReviewModesRestrictedStage()
		{
			using (var session = new LauncherSession(d => MakeSynoptic(d, "PRG", Plan)))
			{
				const string Mark = "{\"project\": \"PRG\", \"book\": \"MRK\", \"id\": \"draft\"";
				string Tasks() => string.Join(" ", JArray.Parse(session.Call("getMyTasksAndChecks", "", Mark + "}")).Select(t => (string)t["name"]));
				JToken stages = JArray.Parse(session.Call("getOpenProjectStages", "", "{\"projects\": [\"PRG\"]}")).Single();
				Assert.Equal("draft Drafting check Team check", string.Join(" ", stages["stages"].Select(s => s["id"] + " " + s["label"])));
				// Team check is not listed yet, because its stage waits for drafting to be
				// complete.
				Assert.Equal("Draft", Tasks());
				// Luke has no tasks, so no book with tasks follows Mark.
				Assert.Equal("MRK", session.Call("getNextBookWithMyTasks", "", "{\"project\": \"PRG\", \"book\": \"MAT\"}"));
				Assert.Equal("MAT", session.Call("getPrevBookWithMyTasks", "", "{\"project\": \"PRG\", \"book\": \"MRK\"}"));
				Assert.Null(session.Call("getNextBookWithMyTasks", "", "{\"project\": \"PRG\", \"book\": \"MRK\"}"));

				// Mark has one chapter, so adding chapter 1 drafts the whole book. After saveTask
				// the team check opens.
				JObject row = JObject.Parse(session.Call("updateTask", "", Mark + ", \"action\": \"addchapter\"}"));
				Assert.Equal(new[] { 1 }, row["completedChapters"].Select(c => (int)c));
				session.Call("saveTask", "", Mark + "}");
				Assert.Equal("Draft Team check", Tasks());
				// The book is not in a completed stage until the team check is also completed and
				// saved.
				Assert.Equal("False", session.Call("isBookInCompletedStage", "", "{\"project\": \"PRG\", \"book\": \"MRK\"}"));
				session.Call("updateTask", "", "{\"project\": \"PRG\", \"book\": \"MRK\", \"id\": \"team\", \"action\": \"completetask\"}");
				session.Call("saveTask", "", "{\"project\": \"PRG\", \"book\": \"MRK\", \"id\": \"team\"}");
				Assert.Equal("True", session.Call("isBookInCompletedStage", "", "{\"project\": \"PRG\", \"book\": \"MRK\"}"));
				// Saving writes the drafted chapter into the plan file as a Done entry.
				Assert.Contains("<Done Book=\"41\" Chapter=\"1\"", File.ReadAllText(Path.Combine(session.ProjectsDir, "PRG", "ProjectProgress.xml")));

				// With review mode restricted to the draft stage, only Mark, the one book drafted
				// in full, is listed, and the stage list takes draft as its value.
				session.Call("updateReviewMode", "", "{\"enabled\": true, \"restrictedStages\": [{\"name\": \"PRG\", \"stage\": \"draft\"}]}");
				Assert.Equal(new[] { "MRK" }, JArray.Parse(session.Call("getBooks", "PRG")).Select(b => (string)b["bookCode"]));
				Assert.Equal("draft", (string)JArray.Parse(session.Call("getOpenProjectStages", "", "{\"projects\": [\"PRG\"]}")).Single()["value"]);
			}
		}

		[Fact]
		public void J29_ATeamTasksRowAfterAnUpdate_ShowsTheTeamsChapters()
		{
			// Here the draft of Mark is assigned to a user named Team rather than left with an
			// empty user.
			using (var session = new LauncherSession(d => MakeSynoptic(d, "PRT", "<ProjectProgress PlannedBooks=\"MRK\"><Stage Id=\"draft\" Name=\"Drafting\">" +
				"<Task Id=\"draft\" Name=\"Draft\" Type=\"ManualByChapter\"><Book Num=\"41\"><Assign User=\"Team\" /></Book></Task></Stage></ProjectProgress>")))
			{
				JObject row = JObject.Parse(session.Call("updateTask", "", "{\"project\": \"PRT\", \"book\": \"MRK\", \"id\": \"draft\", \"action\": \"addchapter\"}"));
				// The row after adding chapter 1 names Team, with chapter 1 both assigned and
				// completed.
				Assert.Equal("Team 1 1", $"{row["assignedUserName"]} {string.Join(",", row["assignedChapters"])} {string.Join(",", row["completedChapters"])}");
			}
		}
	}
}
