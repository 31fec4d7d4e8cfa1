using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Paratext.Checks;
using Paratext.Data;
using Paratext.Data.Checking;
using Paratext.Data.Find;
using Paratext.Data.Repository;
using PtxUtils;
using PtxUtils.Progress;
using SIL.Scripture;

namespace Paratext.Checking
{
	using Checks = Paratext.Checks.Checks;


	/// <summary>
	/// Collects what the checks report through RecordError into the list set by RunSingleCheck or
	/// Run; RecordError must not be called before one of them has set that list.
	/// </summary>
	public class RunBasicChecks : IRecordCheckError
	{
		/// <summary>
		/// In studies of checking results we've seen up to at least 4,000 result items
		/// </summary>
		private const int maxCheckingResults = 5000;

		#region Static methods

		/// <summary>
		/// Message telling the user that the settings of a check are incomplete.
		/// (Parameters: check name, command used to edit the settings.)
		/// </summary>
		public static string setupNeeded;

		/// <summary>
		/// This is a static list of all the basic checks in this assembly.  Initially they are instantiated without text.
		/// </summary>
		private static readonly List<ScriptureCheckBase> basicChecksList = new List<ScriptureCheckBase>();
		static RunBasicChecks()
		{
			// The list is rebuilt inside the localization updater so the check instances and
			// setupNeeded follow the current interface language.
			NetLoc.Localizer.Default.RegisterAndUpdateLocUpdater(new NetLoc.SimpleLocUpdater(loc =>
			{
				// Clearing first keeps a rerun of the updater from adding every check a second
				// time.
				basicChecksList.Clear();
				basicChecksList.Add(new Checks.ChapterVerseCheck());
				basicChecksList.Add(new Checks.CapitalizationCheck());
				basicChecksList.Add(new Checks.MarkerCheck());
				basicChecksList.Add(new Checks.RepeatedWordsCheck());
				basicChecksList.Add(new Checks.CharactersCheck());
				basicChecksList.Add(new Checks.MatchedPairsCheck());
				basicChecksList.Add(new Checks.PunctuationCheck());
				basicChecksList.Add(new Checks.QuotationCheck());
				basicChecksList.Add(new Checks.CrossReferencesCheck());
				basicChecksList.Add(new Checks.NumberCheck());
				basicChecksList.Add(new Checks.QuotedTextCheck());

				setupNeeded = NetLoc.Localizer.Str("Results from the {0} check may be misleading because settings are incomplete.\n\nYou can edit the settings using {1}.");
			}));
		}
		#endregion

		#region Member Variables
		private readonly ChecksDataSource checksDataSource;
		private readonly List<ScriptureCheckBase> checksToRun;
		private List<VerseListItem> checkListResults;
		private readonly ScrText scrText;

		private CheckingStatusRecorder recorder;
		#endregion

		public RunBasicChecks(ScrText scrText, List<ScriptureCheckBase> checksToRun)
		{
			this.checksToRun = checksToRun;
			this.scrText = scrText;
			checksDataSource = new ChecksDataSource(scrText);
		}

		/// <summary>
		/// Gets the read-only enumeration of the available basic checks.  They are in the order of the checks menu.
		/// </summary>
		public static List<ScriptureCheckBase> AvailableChecks
		{
			// Hands out the shared list itself rather than a copy, and its contents are replaced
			// whenever the localization updater runs.
			get { return basicChecksList; }
		}

		/// <summary>
		/// This VerseListItem is a special message that tells the user that the number of Checking Errors is maxxed out.
		/// Only create it when needed.
		/// </summary>
		internal static VerseListItem OverflowItem
		{
			get
			{
				// A new item is built on each get. The limit is formatted into the text, e.g.
				// "Only showing first 5000 results".
				return new VerseListItem("# " + string.Format(NetLoc.Localizer.Str("Only showing first {0} results"), maxCheckingResults));
			}
		}

		/// <summary>
		/// Run a check that has already been used to manually scroll through Checking errors.  Much of this duplicates Run() but using
		/// the single check given and using an already loaded into memory set of Scripture text to run the check.
		/// </summary>
		/// <param name="check"></param>
		/// <param name="cds">This must hold the same book that was in DataSource when check was created, and if the specified
		/// check requires a "collections" data file it must have loaded that into this datasource.</param>
		/// <param name="firstChapter">Chapters outside this range will not be reported.  This applies only if a single
		/// chapter is to be checked, i.e. -1's are given here if it's a whole book.</param>
		/// <param name="lastChapter">Chapters outside this range will not be reported.  This applies only if a single
		/// chapter is to be checked, i.e. -1's are given here if it's a whole book.</param>
		/// <param name="setupComplete"></param>
		/// <returns></returns>
		public List<VerseListItem> RunSingleCheck(
			ScriptureCheckBase check,
														ChecksDataSource cds,
														int firstChapter,
														int lastChapter,
														out bool setupComplete)
		{
			var results = new List<VerseListItem>();
			// RecordError appends to checkListResults, so it must point at this call's list before
			// the check calls back through this.
			checkListResults = results;

			try
			{
				check.Run(cds.BookNum, cds, this);
				// Filtering applies only when both ends are given; -1 on either side keeps every
				// chapter.
				if (firstChapter != -1 && lastChapter != -1)
				{
					KeepErrorsInRange(results, firstChapter, lastChapter);
				}
			}
			catch (RequiredCheckSettingsMissingException ex)
			{	// bail now so that it doesn't try to find a citation
				// The check may have reported items before throwing, so the message is added only
				// if no item already ends with it.
				if (!results.Exists(vli => vli.Message.EndsWith(ex.Message, StringComparison.Ordinal)))
				{
					results.Add(new VerseListItem(ex.Message));
				}
			}
			// Evaluated even after the exception, so the caller always gets the setup state.
			setupComplete = string.IsNullOrEmpty(ValidateCheckSetup(check, cds));
			return results;
		}

		/// <summary>
		/// Called before the first run (once per session) to initialize.
		/// If this is called with saveResults true for a different ScrText instance, it will
		/// recreate the result recorder for that ScrText, which is needed by the Checks tab, but
		/// will lose results already recorded for any other ScrText.
		/// </summary>
		/// <param name="saveResults">true to save the results in ChecksDB (not done for resource projects)</param>
		/// <param name="cds">data source to initialize the checks with; if null, this instance's own data source is used</param>
		/// <param name="clearParserCache">true to flush parse data from any caches.</param>
		public void Initialize(bool saveResults, ChecksDataSource cds = null, bool clearParserCache = true)
		{

			if (clearParserCache)
			{
				scrText.Parser.ClearCaches();
			}

			// Results are not recorded for resource projects.
			recorder = saveResults && !scrText.IsResourceProject ? new CheckingStatusRecorder(scrText) : null;
			// A null cds means the checks read from this runner's own data source.
			foreach (var check in checksToRun)
			{
				check.Initialize(cds ?? checksDataSource);
			}
		}

		/// <summary>
		/// This add a CheckError to the list of errors held here.
		/// </summary>
		public void RecordError(ITextToken token, int offset, int length,
			Enum<CheckType> checkType, string message, Enum<MessageId> messageId,
			VerseListItemType type)
		{
			// The token must be a ParatextTextToken; any other type throws InvalidCastException
			// here.
			var pToken = (ParatextTextToken)token;
			var seltext = "";
			var selstart = 0;
			// GenerateVerseKeyTokenizer creates one token per verse, which has no text, but
			// XmlTextParser creates multiple tokens per verse where non-null text will be
			// subdivided by the character categorizer (e.g. into whole words). So valid
			// tokens either have text, or their VerseRef refers to a whole verse.
			if (pToken.Text != null)
			{
				// selstart is relative to the verse, e.g. token VerseOffset 12 plus offset 3 gives
				// 15. A token without text leaves an empty selection at 0.
				seltext = pToken.Text.SubstringSafe(offset, length);
				selstart = pToken.VerseOffset + offset;
			}

			RecordError(pToken.VerseRef, seltext, selstart, message, checkType, messageId, type);
		}

		/// <summary>
		/// This adds a new CheckError to the list of Check Errors using the parameters given
		/// </summary>
		public void RecordError(VerseRef vref, string text, int selectionStart,
			string message, Enum<CheckType> checkType, Enum<MessageId> messageId,
			VerseListItemType type)
		{
			// At 5000 items one overflow item is added, making 5001. From then on Count is above
			// the limit, so later errors are dropped and no second overflow item appears.
			if (checkListResults.Count >= maxCheckingResults)
			{
				if (checkListResults.Count == maxCheckingResults)
				{
					checkListResults.Add(OverflowItem);
				}
				return;
			}

			VerseListItem listItem;
			// A default reference yields an item with no selection, which KeepErrorsInRange
			// removes whenever a chapter range is applied.
			if (!vref.IsDefault)
			{
				listItem = new VerseListItem(new ScriptureSelection(vref.Clone(), text, selectionStart), message, messageId, type);
			}
			else
			{
				// When we get here it's a bug and should be fixed, but until then we don't want to crash.
				checksDataSource.ReportFail("Check could not determine Verse reference - ask Robin to determine why check failed");
				listItem = new VerseListItem(null, message, messageId, type);
			}

			checkListResults.Add(listItem);
		}

		public List<VerseListItem> Run(BookSet booksToCheck, int firstChapter, int lastChapter, out bool atLeastOneCheckSetup)
		{
			var results = new Dictionary<ScriptureCheckBase, List<VerseListItem>>();
			// Flags of every check are combined so each book's text is loaded once, in a form that
			// serves all of them.
			var neededFormat = CheckDataFormat.None;
			foreach (var check in checksToRun)
			{
				results[check] = new List<VerseListItem>();
				neededFormat |= check.NeededFormat;
			}

			var finalResults = new List<VerseListItem>();
			// Total steps are books times checks. Incr runs once per check per book, even when the
			// check throws.
			using (var progress = Progress.Mgr.StartTask(0, booksToCheck.Count * checksToRun.Count, NetLoc.Localizer.Str("Running Basic Checks")))
			{
				foreach (var bookNum in booksToCheck.SelectedBookNumbers)
				{
					// Cancellation is checked only between books; results gathered so far are
					// still returned.
					if (progress.Cancelled)
					{
						break;
					}

					// BTW, this doesn't do anything to deal with embedded parallel passages.
					checksDataSource.GetText(bookNum, 0, neededFormat);

					foreach (var check in checksToRun)
					{
						// Each check's list grows across all books, so the 5000 limit applies per
						// check over the whole run, not per book.
						checkListResults = results[check];
						try
						{
							check.Run(bookNum, checksDataSource, this);
							if (firstChapter != -1 && lastChapter != -1)
							{
								KeepErrorsInRange(checkListResults, firstChapter, lastChapter);
							}
							if (recorder != null)
							{
								recorder.RecordOneCheck(checkListResults, bookNum, check.Type);
							}
						}
						catch (RequiredCheckSettingsMissingException ex)
						{   // bail now so that it doesn't try to find a citation
							// add this only if it isn't already added.
							if (!finalResults.Exists(vli => vli.Message.EndsWith(ex.Message, StringComparison.Ordinal)))
							{
								finalResults.Add(new VerseListItem(ex.Message));
							}
						}

						progress.Incr(1);
					}
				}

				// Save the check results if we haven't been cancelled.  We do this outside of
				// the loop over books so that users can cancel the checking after some number
				// of books (e.g. if it is taking too long) and still get complete results that
				// they can accept.
				if (recorder != null)
				{
					CheckingStatuses.Get(scrText).Save();
				}

				atLeastOneCheckSetup = false;
				// output the checks that weren't set up to run and add results from checks that were run.
				foreach (var check in checksToRun)
				{
					var complaint = ValidateCheckSetup(check, checksDataSource);
					if (!string.IsNullOrEmpty(complaint))
					{
						finalResults.Add(new VerseListItem(complaint));
					}
					else
					{
						atLeastOneCheckSetup = true;
					}
					finalResults.AddRange(results[check]);
				}
			}

			return finalResults;

		}

		private static void KeepErrorsInRange(List<VerseListItem> errorList, int firstChapter, int lastChapter)
		{
			// The range is inclusive, e.g. 3 and 5 keep chapters 3, 4 and 5. Items with no verse
			// reference are removed too.
			errorList.RemoveAll(item => !item.VerseReference.HasValue || item.VerseReference.Value.ChapterNum < firstChapter
											|| item.VerseReference.Value.ChapterNum > lastChapter);
		}

		private static string ValidateCheckSetup(ScriptureCheckBase check, ChecksDataSource cds)
		{
			if (!check.SetupComplete)
			{
				// setupNeeded is set by the localization updater; if it were still null,
				// String.Format would throw ArgumentNullException.
				return String.Format(setupNeeded, check.GetLocalizedCheckName(cds), check.LocalizedSetupCommand);
			}

			return null;
		}

		private string CreateCheckSettingsLabel(BookSet booksToCheck, int firstChapter, int lastChapter)
		{
			var sb = new StringBuilder();
			sb.Append(GetBookString(booksToCheck, firstChapter, lastChapter));

			var needsSeparator = false;
			sb.Append("; Checks run: ");

			// Only checks whose setup is complete are named, comma separated, e.g. "<books>;
			// Checks run: A, B".
			foreach (var check in checksToRun.Where(c => c.SetupComplete))
			{
				if (needsSeparator)
					sb.Append(", ");
				sb.Append(check.GetLocalizedCheckName(checksDataSource));
				needsSeparator = true;
			}

			return sb.ToString();
		}

		private string GetBookString(BookSet booksToCheck, int firstChapter, int lastChapter)
		{
			int bookNum = booksToCheck.FirstSelectedBookNum;
			// FirstSelectedBookNum is used only when exactly one book is selected; otherwise the
			// set is summarized against the books present.
			string bookString = booksToCheck.Count == 1 ? CanonX.BookNumberToName(bookNum) :
				BookSetX.Summary(booksToCheck, scrText.Settings.BooksPresentSet);
			// With one book and chapters 3 to 5 this gives the book name followed by " 3-5".
			if (booksToCheck.Count == 1 && firstChapter != -1 && lastChapter != -1) // will be false for "Chapter in View"
			{
				return bookString + " " + firstChapter + "-" + lastChapter;
			}

			return bookString;
		}

		/********************************************************
		 * VerseListHandler
		 *******************************************************/
		/// <summary>
		/// This sends basic display commands to ResultsList
		/// </summary>
		private sealed class BasicCheckVerseListHandler : DefaultVerseListHandler
		{
			/// <summary>
			/// The basic checks runner that created this handler.
			/// </summary>
			private readonly RunBasicChecks basicChecks;
			private readonly BookSet booksToCheck;
			private readonly int firstChapter;
			private readonly int lastChapter;

			/// <summary>Constructor</summary>
			public BasicCheckVerseListHandler(RunBasicChecks checks, string headerText, BookSet bookSet, int first, int last)
				: base(headerText, VerseListType.CheckingDialog)
			{
				basicChecks = checks;
				booksToCheck = bookSet;
				firstChapter = first;
				lastChapter = last;
			}
		}
	}
}
