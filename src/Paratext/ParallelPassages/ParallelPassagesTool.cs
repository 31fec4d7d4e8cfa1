/*
 * Builds the display model for one SLT parallel passage and tracks each project's approval state
 * for it. BuildParallelPassage creates a ParallelPassage for the given project names and stores
 * each project's ParallelPassageStatuses in statusMap. From those statuses it fills each text's
 * row flags and picks row or column view. It then sets per-verse approval and edit flags, tooltips
 * and edit links, and can strip glosses. GetPassageState, TogglePassageState and GetPassageDiff
 * look up statusMap by scrText.Name, so until a build has stored that name they return NotChecked
 * or null, or do nothing.
 */
using System.Collections.Generic;
using NetLoc;
using Paratext.Data;
using Paratext.Data.Linguistics;
using Paratext.Data.ParallelPassages;
using Paratext.Data.ProjectProgress;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Users;
using Paratext.SourceLanguageTools;
using PtxUtils;
using SIL.Extensions;
using SIL.Scripture;

namespace Paratext.ParallelPassages
{
	internal class ParallelPassagesTool
	{
		protected ScrText scrText;
		// ReSharper disable once PrivateFieldCanBeConvertedToLocalVariable
		private string forcedColumnViewProject;

		public ScrText ScrText
		{
			get { return scrText; }
			set { scrText = value; }
		}

		/// <summary>
		/// Keyed by project name and filled during BuildParallelPassage; each build overwrites the
		/// entry for every project it shows.
		/// </summary>
		protected readonly Dictionary<string, ParallelPassageStatuses> statusMap = new Dictionary<string, ParallelPassageStatuses>();
		/// <summary>
		/// Holds RowView or ColumnView, plus the Dynamic bit when the view is chosen per text from
		/// verse states; without Dynamic the view stays as set.
		/// </summary>
		private ParallelPassageViewType curViewType = ParallelPassageViewType.RowView;
		private bool showGlossesOfSourceLanguageTexts = true;

		private string BookNotInScope => Localizer.Str("Book not in project scope");
		private string BookNotSelected => Localizer.Str("Book not selected for checking");

		public ParallelPassage BuildParallelPassage(SLTParallelPassage passage, List<string> scrTextNames)
		{
			var pp = new ParallelPassage(passage, scrTextNames);
			foreach (var text in pp.Texts)
			{
				var ppText = ScrTextCollection.Find(text.ScrTextName);
				bool canApproveRow = ppText.Permissions.CanEdit(PermissionType.Passages);

				text.ProjectApprovable = canApproveRow;

				// Must be stored before the All/Any helpers below run, because they index
				// statusMap[name] directly and would throw KeyNotFoundException without it.
				statusMap[text.ScrTextName] =
					ParallelPassageStatuses.Get(ScrTextCollection.Get(text.ScrTextName));

				text.AllIgnored = AreAllVersesIgnored(passage, text.ScrTextName);
				text.AllChecked = AreAllVersesTicked(passage, text.ScrTextName);
				text.AnyOutdated = AreAnyVersesOutdated(passage, text.ScrTextName);
				// Because curViewType is a field, the view chosen for one text carries into later
				// texts and later builds. Row view is chosen when all verses are ticked, all
				// unfinished, or all changed; any mix gives column view.
				if ((curViewType & ParallelPassageViewType.Dynamic) == ParallelPassageViewType.Dynamic)
				{
					if (text.ScrTextName == forcedColumnViewProject)
						curViewType = ParallelPassageViewType.ColumnView | ParallelPassageViewType.Dynamic;
					else if (AreAllVersesTicked(passage, text.ScrTextName) ||
						AllUnfinished(passage, text.ScrTextName) || AllChanged(passage, text.ScrTextName))
					{
						curViewType = ParallelPassageViewType.RowView | ParallelPassageViewType.Dynamic;
					}
					else
						curViewType = ParallelPassageViewType.ColumnView | ParallelPassageViewType.Dynamic;
				}
				text.CanApproveRow = ((curViewType & ParallelPassageViewType.RowView) ==
					ParallelPassageViewType.RowView) & canApproveRow;
				var baseRef = passage.FullHeadReference.ToString();
				text.TextViewType = (curViewType & ParallelPassageViewType.RowView) != 0 ? "row" : "column";
				// Slot 0 is the head reference, because ParallelText puts the head verse first.
				text.ParallelVerses[0].Verse = baseRef;
				text.ParallelVerses[0].CanApproveColumn = ((curViewType & ParallelPassageViewType.ColumnView) ==
					ParallelPassageViewType.ColumnView) && canApproveRow;

				// A verse is marked editable only if the user has write permission for its chapter
				// and the verse has at least one word.
				foreach (var verseRef in passage.Verses)
				{
					for (int j = 0; j < pp.Verses.Count; j++)
					{
						if (pp.Verses[j].Verse == verseRef.Text)
						{
							text.ParallelVerses[j].VerseEditable =
							ppText.Permissions.CanEdit(verseRef.BookNum, verseRef.ChapterNum, null,
								PermissionSet.Write) && text.ParallelVerses[j].Words.Count > 0;
						}
					}
				}

				// k starts at 1 because slot 0 holds the head. Example: for pp.Verses = [head, A,
				// B], A goes to slot 1 and B to slot 2.
				for (int j = 0, k = 1; j < pp.Verses.Count; j++)
				{
					if (pp.Verses[j].Verse != baseRef)
					{
						text.ParallelVerses[k].Verse = pp.Verses[j].Verse;
						text.ParallelVerses[k].CanApproveColumn = ((curViewType & ParallelPassageViewType.ColumnView) == ParallelPassageViewType.ColumnView) && canApproveRow;
						k++;
					}
				}
			}

			SetCellEditability(pp);
			if (!showGlossesOfSourceLanguageTexts)
				RemoveGlosses(pp);
			return pp;
		}

		private static void RemoveGlosses(ParallelPassage pp)
		{
			foreach (var t in pp.Texts)
				foreach (var v in t.ParallelVerses)
					foreach (var w in v.Words)
						w.Gloss = null;
		}

		/// <summary>
		/// Works only on projects that exist and whose settings are editable. The planned-books
		/// check reads the tool's own scrText progress, not the shown project's. Tooltips are
		/// cleared for projects the user cannot approve.
		/// </summary>
		private void SetCellEditability(ParallelPassage pp)
		{
			foreach (var text in pp.Texts)
			{
				if (!string.IsNullOrEmpty(text.ScrTextName))
				{
					var p = ScrTextCollection.Find(text.ScrTextName);
					if (p != null && p.Settings.Editable)
					{
						foreach (var v in text.ParallelVerses)
						{
							var sr = scrText.Progress;
							var refer = new VerseRef(v.Verse);
							if (!sr.PlannedBooks.IsSelected(refer.BookNum))
								v.Tooltip = BookNotInScope;
							else if (v.SourceStatus == PassageStates.Untrained)
								v.Tooltip = BookNotSelected;
							if (!text.ProjectApprovable)
							{
								v.Tooltip = null;
							}

							if (p.Permissions.CanEdit(refer.BookNum, refer.ChapterNum, null, PermissionSet.Write) && p.Settings.BooksPresentSet.IsSelected(refer.BookNum))
								v.EditLink = Localizer.Str("Edit");
						}
					}
				}
			}
		}

		/// <summary>
		/// A default verse means the head reference is used.
		/// </summary>
		public PassageStates GetPassageState(SLTParallelPassage passage, VerseRef verse = default(VerseRef))
		{
			ParallelPassageStatuses status;
			if (statusMap.TryGetValue(scrText.Name, out status))
				return status.GetPassageState(!verse.IsDefault ? verse : passage.FullHeadReference, passage.Verses);
			return PassageStates.NotChecked;
		}

		/// <summary>
		/// States other than NotChecked and OutOfDate become NotChecked. NotChecked and OutOfDate
		/// become Ignored. States that are not settable are left alone.
		/// </summary>
		public void TogglePassageState(SLTParallelPassage passage)
		{
			ParallelPassageStatuses status;
			if (statusMap.TryGetValue(scrText.Name, out status))
			{
				PassageStates state = status.GetPassageState(passage.FullHeadReference, passage.Verses);
				if (ParallelPassageStatuses.IsSettableState(state))
				{
					bool shouldTick = state != PassageStates.NotChecked && state != PassageStates.OutOfDate;
					status.SetPassageState(passage.FullHeadReference, passage.Verses,
											shouldTick ? PassageStates.NotChecked : PassageStates.Ignored);
				}
			}
		}

		/// <summary>
		/// Returns the previous stored text and the current text of the head passage, for
		/// comparison.
		/// </summary>
		public System.Tuple<string, string> GetPassageDiff(SLTParallelPassage passage)
		{
			ParallelPassageStatuses status;
			if (statusMap.TryGetValue(scrText.Name, out status))
				return new System.Tuple<string, string>(status.GetPreviousPassageVersion(passage.FullHeadReference, passage.Verses).GetText(),
					new ParallelPassageCurrentVersion(scrText, passage.FullHeadReference).GetText());
			return null;
		}

		/// <summary>
		/// True when no verse has a settable state; an empty verse list also gives true.
		/// </summary>
		private bool AreAllVersesIgnored(SLTParallelPassage passage, string scrTextName)
		{
			foreach (var verse in passage.Verses)
			{
				if (ParallelPassageStatuses.IsSettableState(statusMap[scrTextName].GetPassageState(verse, passage.Verses)))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Ticked means every verse is in a state other than NotChecked and OutOfDate.
		/// </summary>
		private bool AreAllVersesTicked(SLTParallelPassage passage, string scrTextName)
		{
			foreach (var verse in passage.Verses)
			{
				PassageStates psi = statusMap[scrTextName].GetPassageState(verse, passage.Verses);
				if (psi == PassageStates.NotChecked || psi == PassageStates.OutOfDate)
					return false;
			}

			return true;
		}

		private bool AreAnyVersesOutdated(SLTParallelPassage passage, string scrTextName)
		{
			foreach (var verse in passage.Verses)
			{
				if (statusMap[scrTextName].GetPassageState(verse, passage.Verses) == PassageStates.OutOfDate)
					return true;
			}

			return false;
		}

		/// <summary>
		/// True when no verse is NotChecked or Ignored, so every verse has changed in some way.
		/// </summary>
		private bool AllChanged(SLTParallelPassage passage, string scrTextName)
		{
			foreach (var verse in passage.Verses)
			{
				PassageStates psi = statusMap[scrTextName].GetPassageState(verse, passage.Verses);
				if (psi == PassageStates.NotChecked || psi == PassageStates.Ignored)
					return false;
			}

			return true;
		}

		/// <summary>
		/// True when no verse is Ignored or OutOfDate; an empty list gives true, as in the other
		/// All helpers.
		/// </summary>
		private bool AllUnfinished(SLTParallelPassage passage, string scrTextName)
		{
			foreach (var verse in passage.Verses)
			{
				PassageStates psi = statusMap[scrTextName].GetPassageState(verse, passage.Verses);
				if (psi == PassageStates.Ignored || psi == PassageStates.OutOfDate)
					return false;
			}

			return true;
		}
	}
}
