using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Paratext.Data.Find;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Checking
{
	/// <summary>The basic checks, by the names their results are recorded under.</summary>
	public sealed class CheckType
	{
		public static readonly Enum<CheckType> ChapterVerse = new Enum<CheckType>("ChapterVerse");
		public static readonly Enum<CheckType> Capitalization = new Enum<CheckType>("Capitalization");
		public static readonly Enum<CheckType> Marker = new Enum<CheckType>("Marker");
		public static readonly Enum<CheckType> RepeatedWord = new Enum<CheckType>("RepeatedWord");
		public static readonly Enum<CheckType> Character = new Enum<CheckType>("Character");
		public static readonly Enum<CheckType> MatchedPairs = new Enum<CheckType>("MatchedPairs");
		public static readonly Enum<CheckType> Punctuation = new Enum<CheckType>("Punctuation");
		public static readonly Enum<CheckType> Quotation = new Enum<CheckType>("Quotation");
		public static readonly Enum<CheckType> Reference = new Enum<CheckType>("Reference");
		public static readonly Enum<CheckType> Number = new Enum<CheckType>("Number");
		public static readonly Enum<CheckType> QuotedText = new Enum<CheckType>("QuotedText");
	}

	/// <summary>What a check's message says, by a name that stays when the message is translated (a denial names it).</summary>
	public sealed class MessageId
	{
		static Enum<MessageId> Id(string name) => new Enum<MessageId>(name);
		/// <summary>
		/// IsDenied compares stored MessageId attributes with InternalValue, so what these ids hold
		/// must stay as the files store it.
		/// </summary>
		public static readonly Enum<MessageId> None = Id("None");
		public static readonly Enum<MessageId> Char_CharacterInvalid = Id("Char_CharacterInvalid"), Char_CharComboInvalid = Id("Char_CharComboInvalid");
		public static readonly Enum<MessageId> Quot_WordMedialCloser = Id("Quot_WordMedialCloser"), Quot_CloserUnexpected = Id("Quot_CloserUnexpected"),
			Quot_OpenerUnexpected = Id("Quot_OpenerUnexpected"), Quot_OpenAfterAlternate = Id("Quot_OpenAfterAlternate"),
			Quot_VerseUnexpected = Id("Quot_VerseUnexpected"), Quot_ContinuerMissingOrNotClosed = Id("Quot_ContinuerMissingOrNotClosed"),
			Quot_ContinuerMissing = Id("Quot_ContinuerMissing"), Quot_OpenedError = Id("Quot_OpenedError"), Quot_Level2Unexpected = Id("Quot_Level2Unexpected"),
			Quot_Level3Unexpected = Id("Quot_Level3Unexpected"), Quot_PrimQuotMarkFoundButAltExpected = Id("Quot_PrimQuotMarkFoundButAltExpected"),
			Quot_AltQuotMarkFoundButPrimExpected = Id("Quot_AltQuotMarkFoundButPrimExpected"), Quot_UnexpectedQuote = Id("Quot_UnexpectedQuote"),
			Quot_MissingExpectedQuote = Id("Quot_MissingExpectedQuote");
		public static readonly Enum<MessageId> CV_MissingChapter = Id("CV_MissingChapter"), CV_MissingVerse = Id("CV_MissingVerse"),
			CV_VerseOutOfOrder = Id("CV_VerseOutOfOrder"), CV_InvalidVerse = Id("CV_InvalidVerse"), CV_InvalidChapter = Id("CV_InvalidChapter");
		public static readonly Enum<MessageId> Cap_Uncapitalized = Id("Cap_Uncapitalized");
		public static readonly Enum<MessageId> Mark_Unknown = Id("Mark_Unknown"), Mark_NotClosed = Id("Mark_NotClosed"), Mark_NotOpened = Id("Mark_NotOpened");
		public static readonly Enum<MessageId> Rep_Word = Id("Rep_Word");
		public static readonly Enum<MessageId> Pair_NotClosed = Id("Pair_NotClosed"), Pair_NotOpened = Id("Pair_NotOpened");
		public static readonly Enum<MessageId> Punct_Invalid = Id("Punct_Invalid");
		public static readonly Enum<MessageId> Ref_Invalid = Id("Ref_Invalid"), Ref_UnknownBook = Id("Ref_UnknownBook"), Ref_OutOfRange = Id("Ref_OutOfRange"),
			Ref_OriginMismatch = Id("Ref_OriginMismatch");
		public static readonly Enum<MessageId> Num_Invalid = Id("Num_Invalid");
		public static readonly Enum<MessageId> QText_QuoteInside = Id("QText_QuoteInside");
	}

	/// <summary>Takes the errors a check finds.</summary>
	public interface IRecordCheckError
	{
		/// <summary>An error in the text of a token, <paramref name="length"/> characters from <paramref name="offset"/>.</summary>
		void RecordError(ITextToken token, int offset, int length, Enum<CheckType> checkType, string message, Enum<MessageId> messageId,
			VerseListItemType type = VerseListItemType.Error);

		/// <summary>An error in a verse: its text, at <paramref name="selectionStart"/> in the verse.</summary>
		void RecordError(VerseRef vref, string text, int selectionStart, string message, Enum<CheckType> checkType, Enum<MessageId> messageId,
			VerseListItemType type = VerseListItemType.Error);
	}

	/// <summary>What a check found in a book: the book's text then (its hash), and how many errors, how many of them denied.</summary>
	public class CheckingStatus
	{
		public CheckingStatus(string book, string check, string md5, int errorCount, int deniedErrorCount)
		{
			Book = book;
			Check = check;
			MD5 = md5;
			ErrorCount = errorCount;
			DeniedErrorCount = deniedErrorCount;
		}

		public string Book { get; }
		public string Check { get; }
		public string MD5 { get; }
		public int ErrorCount { get; }
		public int DeniedErrorCount { get; }
	}

	/// <summary>The checks' results for a project's books, kept in CheckingStatus.xml in its folder (a Status element for each book and check).</summary>
	public class CheckingStatuses
	{
		const string FileName = "CheckingStatus.xml";
		static readonly Dictionary<string, CheckingStatuses> _statuses = new Dictionary<string, CheckingStatuses>();
		readonly ScrText _scrText;
		readonly Dictionary<string, CheckingStatus> _byBookAndCheck;

		CheckingStatuses(ScrText scrText)
		{
			_scrText = scrText;
			// A missing file gives no statuses. A Status without Errors or Denied throws at its
			// int cast, and two for the same book and check throw in ToDictionary.
			_byBookAndCheck = (scrText.FileManager.ReadXml(FileName)?.Elements("Status") ?? Enumerable.Empty<XElement>())
				.Select(e => new CheckingStatus((string)e.Attribute("Book"), (string)e.Attribute("Check"), (string)e.Attribute("MD5"), (int)e.Attribute("Errors"),
					(int)e.Attribute("Denied"))).ToDictionary(s => s.Book + " " + s.Check);
		}

		public static CheckingStatuses Get(ScrText scrText)
		{
			lock (_statuses)
			{
				// One instance per project folder. When the ScrText at that folder is another
				// object, the file is read again. The lock guards the shared dictionary.
				if (!_statuses.TryGetValue(scrText.Directory, out CheckingStatuses statuses) || statuses._scrText != scrText)
					_statuses[scrText.Directory] = statuses = new CheckingStatuses(scrText);
				return statuses;
			}
		}

		/// <summary>
		/// Replaces any status for the same book and check. The change is kept in memory until
		/// Save.
		/// </summary>
		public void PutCheckingStatus(CheckingStatus status) => _byBookAndCheck[status.Book + " " + status.Check] = status;

		/// <summary>
		/// Writes every status, replacing the whole file.
		/// </summary>
		public void Save() => _scrText.FileManager.WriteAllText(FileName, new XElement("CheckingStatuses", _byBookAndCheck.Values.Select(s => new XElement("Status",
			new XAttribute("Book", s.Book), new XAttribute("Check", s.Check), new XAttribute("MD5", s.MD5), new XAttribute("Errors", s.ErrorCount),
			new XAttribute("Denied", s.DeniedErrorCount)))).ToString());
	}

	/// <summary>
	/// The check errors that a project's users denied (said are no errors), kept in ErrorMessageDenials.xml in its folder: a Denial
	/// element for each (attributes MessageId, Ref, Message and Text, the error's selected text). PTLite only reads them.
	/// </summary>
	public class ErrorMessageDenials
	{
		const string FileName = "ErrorMessageDenials.xml";
		readonly HashSet<string> _denials;

		ErrorMessageDenials(ScrText scrText)
		{
			// A missing file gives no denials.
			_denials = new HashSet<string>((scrText.FileManager.ReadXml(FileName)?.Elements("Denial") ?? Enumerable.Empty<XElement>())
				.Select(e => Key((string)e.Attribute("MessageId"), (string)e.Attribute("Ref"), (string)e.Attribute("Message"), (string)e.Attribute("Text"))));
		}

		/// <summary>
		/// Reads the file on every call, so new denials are seen.
		/// </summary>
		public static ErrorMessageDenials Get(ScrText scrText) => new ErrorMessageDenials(scrText);

		/// <summary>
		/// Fields are joined with "\0", so fields with spaces can't run into one another.
		/// string.Join writes a null as "", so a missing attribute matches an empty value: ("A",
		/// "GEN 1:1", "m", null) gives "A\0GEN 1:1\0m\0".
		/// </summary>
		static string Key(string messageId, string vref, string message, string text) => string.Join("\0", messageId, vref, message, text ?? "");

		/// <summary>
		/// The verse's ToString must match the form of the stored Ref attribute for a denial to be
		/// found.
		/// </summary>
		public bool IsDenied(Enum<MessageId> messageId, VerseRef vref, string message, string selectedText) =>
			_denials.Contains(Key(messageId.InternalValue, vref.ToString(), message, selectedText));
	}
}
