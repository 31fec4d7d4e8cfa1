/*
 * Records, for each book and check type, how many errors a check found and how many of them were
 * denied, and stores each result in the project's checking statuses together with a hash of the
 * book text. The denials, statuses and edit permission are loaded lazily on the first record call.
 * Nothing is stored when the user lacks a non-observer role. RecordOneCheck can be called
 * repeatedly with a growing error list. For each list object it remembers how many items it has
 * already counted, counts only the new ones, and adds them to running totals per book and check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Checking;
using Paratext.Data.Find;
using Paratext.Data.Users;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Checks
{
	public class CheckingStatusRecorder
	{
		private readonly ScrText scrText;
		protected ErrorMessageDenials denials;
		private CheckingStatuses checkingStatuses;
		private bool canEdit;
		/// <summary>
		/// Book id to hash of the book text. The hash is computed the first time a book is recorded
		/// and then reused for every later record of that book by this recorder.
		/// </summary>
		private readonly Dictionary<string, string> md5s = new Dictionary<string, string>();
		private readonly Dictionary<string, int> runningErrorCount = new Dictionary<string, int>();
		private readonly Dictionary<string, int> runningDeniedErrorCount = new Dictionary<string, int>();
		/// <summary>
		/// Per error list, how many items have been counted so far and the last item seen. For
		/// lists with default equality the key is the list object itself, so a new list object
		/// starts again from zero.
		/// </summary>
		private Dictionary<IReadOnlyList<VerseListItem>, ListStateInfo> previousVerseListStates = new Dictionary<IReadOnlyList<VerseListItem>, ListStateInfo>();
		private class ListStateInfo
		{
			public int Count { get; set; }
			public VerseListItem LastItem { get; set; }
		}

		/// <summary>Creates a CheckingStatusRecorder for the given project.</summary>
		/// <param name="scrText">Project to record the check information for.</param>
		/// <exception cref="ArgumentException"> If passed a
		///  <see cref="IScrText.IsResourceProject">resource project</see>.
		/// </exception>
		public CheckingStatusRecorder(ScrText scrText)
		{
			if (scrText.IsResourceProject)
				throw new ArgumentException("Can not record checking results for a resource");
			this.scrText = scrText;
		}

		/// <summary>
		/// Every call overwrites the stored status for this book and check name with the given
		/// counts and the cached hash.
		/// </summary>
		private void RecordCheck(int bookNum, string checkName, int errorCount, int deniedErrorCount)
		{
			var englishBookName = Canon.BookNumberToId(bookNum);
			if (!md5s.ContainsKey(englishBookName))
				md5s.Add(englishBookName, StringUtils.FindHashHex(scrText.GetText(bookNum)));
			checkingStatuses.PutCheckingStatus(new CheckingStatus(englishBookName, checkName, md5s[englishBookName], errorCount, deniedErrorCount));
		}

		/// <summary>
		/// Records that a check was done even though it found no errors
		/// </summary>
		public void RecordSuccessfulCheck(int bookNum, Enum<CheckType> checkType, int deniedErrorCount)
		{
			// A null denials field means Initialize has not run yet.
			if (denials == null)
				Initialize();
			if (canEdit)
				RecordCheck(bookNum, checkType.ToString(), 0, deniedErrorCount);
		}

		/// <summary>
		/// Records the list of errors found. Because VerseListItems are immutable objects, it is
		/// assumed that this list is not the same list object, and potentially not the same
		/// content, that was previously passed in.
		/// </summary>
		[SuppressMessage("ReSharper", "PossibleUnintendedReferenceComparison")]
		public void RecordOneCheck(IReadOnlyList<VerseListItem> errorList, int bookNum, Enum<CheckType> checkType)
		{
			if (denials == null)
				Initialize();
			if (!canEdit)
				return;

			// First sight of a list counts it from the start. If the list shrank, or the item at
			// the previously counted position is no longer the same object, the count resets so
			// the whole list is treated as new. Example: counted 3 items before, now 5 with item 2
			// unchanged, so only items 3 and 4 are counted.
			if (!previousVerseListStates.TryGetValue(errorList, out var prevState))
				previousVerseListStates[errorList] = prevState = new ListStateInfo { Count = 0 };
			else if (errorList.Count < prevState.Count ||
				prevState.Count > 0 && errorList[prevState.Count - 1] != prevState.LastItem)
			{
				prevState.Count = 0; // Invalidate
			}

			var bookEnglishName = Canon.BookNumberToId(bookNum);
			var checkName = checkType.ToString();
			var key = bookEnglishName + " " + checkName;

			int errorCount, deniedErrorCount;
			// An overflow list's items are counted raw, with no denial lookup and zero denied. An
			// unchanged count returns without recording anything.
			if (ListHasOverflow(errorList))
			{
				if (errorList.Count == prevState.Count)
					return; // No more errors in the list added since last time
				errorCount = errorList.Count - prevState.Count;
				prevState.Count = errorList.Count;
				deniedErrorCount = 0;
			}
			else
			{
				var newItems = errorList.Skip(prevState.Count).ToList();
				// Only the newly added items are checked here; any of them from another book
				// throws.
				if (newItems.Any(i => new VerseRef(i.BBBCCCVVV()).BookNum != bookNum))
					throw new InvalidOperationException("New items in errorList passed to RecordOneCheck must all be for the specified book.");
				errorCount = newItems.Count(item =>
					!denials.IsDenied(item.MessageID, item.Selection.VerseRef, item.Message, item.Selection.SelectedText));
				// Denied count is the new items minus the non-denied ones, e.g. 5 new with 4 not
				// denied gives 1.
				deniedErrorCount = errorList.Count - prevState.Count - errorCount;
				prevState.Count = errorList.Count;
			}

			// Totals accumulate per "book check" key across calls, so the recorded status covers
			// every item counted since this recorder was created.
			if (runningErrorCount.ContainsKey(key))
			{
				errorCount += runningErrorCount[key];
				deniedErrorCount += runningDeniedErrorCount[key];
			}
			runningErrorCount[key] = errorCount;
			runningDeniedErrorCount[key] = deniedErrorCount;

			RecordCheck(bookNum, checkName, errorCount, deniedErrorCount);
			// Stored after recording; LastOrDefault leaves it null for an empty list.
			prevState.LastItem = errorList.LastOrDefault();
		}

		private static bool ListHasOverflow(IReadOnlyList<VerseListItem> errorList)
		{
			if (errorList.Count == 0)
				return false;
			var lastItem = errorList[errorList.Count - 1];
			// The list counts as overflowed when its last item has no selection and its message
			// starts with "## ".
			return lastItem.Selection == null && lastItem.Message.StartsWith("## ", StringComparison.Ordinal);
		}

		private void Initialize()
		{
			denials = ErrorMessageDenials.Get(scrText);
			checkingStatuses = CheckingStatuses.Get(scrText);
			canEdit = scrText.Permissions.HaveRoleNotObserver;
		}
	}
}
