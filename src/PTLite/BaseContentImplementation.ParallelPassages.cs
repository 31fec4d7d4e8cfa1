using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Paratext.Data;
using Paratext.Data.ParallelPassages;
using Paratext.ParallelPassages;
using Paratext.ParallelPassages.Filter;
using PTLite.jsonInterops;
using SIL.Scripture;
using ParallelPassage = PTLite.jsonInterops.ParallelPassage;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region parallel passages
		/// <summary>The status the page shows for each state of a passage.</summary>
		static readonly Dictionary<PassageStates, string> _passageStatusNames = new Dictionary<PassageStates, string>
		{
			{ PassageStates.NotChecked, "Unfinished" }, { PassageStates.OutOfDate, "Outdated" }, { PassageStates.Match, "Finished" },
			{ PassageStates.Ignored, "Finished" }, { PassageStates.MissingText, "MissingText" }, { PassageStates.Untrained, "Uncreated" },
		};

		/// <summary>The passage of the list the page names (by its head verse and its verses), or null when the list has none such.</summary>
		static SLTParallelPassage FindPassage(ParallelPassage passage) => ParallelPassageAccessor.GetAllPassages().FirstOrDefault(p =>
			p.Reference.ToString() == passage?.reference && p.Verses.Select(v => v.ToString()).SequenceEqual(passage.verses ?? new string[0]));

		/// <summary>A passage tool on a project with the passage built (its states read).</summary>
		static ParallelPassagesTool PassageTool(string project, SLTParallelPassage passage)
		{
			// Each caller queries the returned tool about the same passage, built here for this
			// one project.
			var tool = new ParallelPassagesTool { ScrText = ScrTextCollection.Get(project) };
			tool.BuildParallelPassage(passage, new List<string> { project });
			return tool;
		}

		/// <summary>
		/// The passages of the list whose head verse is in the book (and chapter, and verse, when given) with at least two of
		/// their verses in the project's books; of the kind versesFilter names (NTtoNT, OTtoOT, NTtoOT, Gospels; all when none)
		/// and in the status passageStatusFilter names (any when none).
		/// </summary>
		public virtual IEnumerable<ParallelPassage> GetParallelPassages(ParallelPassagesRequest request, Action<string, string> changeListener)
		{
			ScrText scrText = ScrTextCollection.Get(request.project);
			var projectFilter = new PassageProjectBookFilter();
			projectFilter.Initialize(scrText);
			// A name that doesn't parse, letter case aside, leaves kind at the enum's zero value.
			Enum.TryParse(request.versesFilter, true, out ParallelPassageFilter kind);
			// Every state whose page name equals the filter is OR-ed in. "Finished" gives Match |
			// Ignored. An unknown or empty name gives 0, which turns the status filter off below.
			PassageStates states = _passageStatusNames.Where(s => s.Value == request.passageStatusFilter).Aggregate((PassageStates)0, (all, s) => all | s.Key);
			var statusFilter = new PassageStatusFilter(states, false);
			statusFilter.Initialize(scrText);
			// ToList runs the filters now, so the caller gets a finished list.
			return ParallelPassageAccessor.GetAllPassages().Where(p =>
			{
				// The head verse is compared in the project's versification, so the book, chapter
				// and verse given are in the project's numbering.
				VerseRef head = p.Reference.Clone();
				head.ChangeVersification(scrText.Settings.Versification);
				return head.Book == request.book && (string.IsNullOrEmpty(request.chapter) || head.Chapter == request.chapter) &&
					(string.IsNullOrEmpty(request.verse) || head.Verse == request.verse) && projectFilter.Accept(p) &&
					ParallelPassageAccessor.AcceptPassage(p, kind) && (states == 0 || statusFilter.Accept(p));
			}).Select(p => new ParallelPassage
			{
				reference = p.Reference.ToString(),
				fullHeadReference = p.FullHeadReference.ToString(),
				verses = p.Verses.Select(v => v.ToString()).ToArray(),
				parallelWords = p.ParallelWords.ToArray(),
			}).ToList();
		}

		/// <summary>The passage with each project's text of each of its verses, word by word, as XML (null for a passage not in the list).</summary>
		public virtual string GetParallelPassage(ParallelPassageRequest request, Action<string, string> changeListener)
		{
			SLTParallelPassage passage = FindPassage(request.passage);
			if (passage == null)
				return null;
			// The first project sets the tool's project, and an empty projects list throws here.
			var tool = new ParallelPassagesTool { ScrText = ScrTextCollection.Get(request.projects[0]) };
			return tool.BuildParallelPassage(passage, request.projects.ToList()).ToXml();
		}

		/// <summary>The passage's status in the project (null for a passage not in the list).</summary>
		public virtual string GetParallelPassageStatus(SingleParallelPassage passage)
		{
			SLTParallelPassage found = FindPassage(passage.passage);
			// The indexer throws for a state the table above doesn't list.
			return found == null ? null : _passageStatusNames[PassageTool(passage.project, found).GetPassageState(found)];
		}

		/// <summary>The passage's verse as it was marked finished and as it is now (null for a passage not in the list).</summary>
		public virtual string GetOutdatedPassageDiff(SingleParallelPassage statusRequest)
		{
			SLTParallelPassage found = FindPassage(statusRequest.passage);
			Tuple<string, string> diff = found == null ? null : PassageTool(statusRequest.project, found).GetPassageDiff(found);
			// No diff gives null; otherwise the JSON is {previous, current}.
			return diff == null ? null : JsonConvert.SerializeObject(new { previous = diff.Item1, current = diff.Item2 });
		}

		/// <summary>Marks the passage finished, or unfinished when it is finished, and returns it (null for a passage not in the list).</summary>
		public virtual string ToggleParallelPassageStatus(SingleParallelPassage passage)
		{
			SLTParallelPassage found = FindPassage(passage.passage);
			if (found == null)
				return null;
			PassageTool(passage.project, found).TogglePassageState(found);
			// The reply echoes the request as given, not the new status.
			return JsonConvert.SerializeObject(passage);
		}
		#endregion
	}
}
