using System.Collections.Generic;
using NetLoc;
using Paratext.Data;
using Paratext.Data.Checking;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Checks.Checks
{
	/// <summary>
	/// Checks a book's markers: each one known to the project's stylesheet, each end marker closing a marker that is open, and each
	/// character marker outside a note closed before its paragraph ends (a note's own character markers end with the note); a marker
	/// not closed is reported at the verse where it opened.
	/// </summary>
	public class MarkerCheck : ScriptureCheckBase
	{
		ScrVers versification;

		public override Enum<CheckType> Type => CheckType.Marker;

		public override CheckDataFormat NeededFormat => CheckDataFormat.UsfmTokens;

		public override string GetLocalizedCheckName(ChecksDataSource source) => Localizer.Str("Markers");

		public override void Initialize(ChecksDataSource source)
		{
			versification = source.ScrText.Settings.Versification;
		}

		public override void Run(int bookNum, ChecksDataSource source, IRecordCheckError recordError)
		{
			var vref = new VerseRef(bookNum, 1, 0, versification);
			// Markers still open, innermost last, each with the verse where it opened, so a marker
			// not closed is reported there.
			var open = new List<(UsfmToken token, VerseRef verse)>();
			void Error(string marker, string message, Enum<MessageId> id, VerseRef? verse = null) =>
				recordError.RecordError(verse ?? vref, "\\" + marker, 0, string.Format(message, "\\" + marker), Type, id);
			void EndParagraph()
			{
				foreach (var (token, verse) in open)
				{
					// Unknown markers are kept open only so that an end marker can match them; at
					// a paragraph's end they are dropped without a further error.
					if (token.Type == UsfmTokenType.Character || token.Type == UsfmTokenType.Note)
						Error(token.Marker, Localizer.Str("Marker {0} is not closed"), MessageId.Mark_NotClosed, verse);
				}
				open.Clear();
			}

			foreach (UsfmToken token in source.UsfmTokens)
			{
				switch (token.Type)
				{
					case UsfmTokenType.Book:
					case UsfmTokenType.Paragraph:
					case UsfmTokenType.Chapter:
						// A book, paragraph or chapter marker ends the paragraph, so each
						// character or note marker still open is reported and the list is emptied.
						EndParagraph();
						if (token.Type == UsfmTokenType.Chapter)
						{
							vref.Chapter = token.Data;
							vref.VerseNum = 0;
						}
						break;
					case UsfmTokenType.Verse:
						vref.Verse = token.Data;
						break;
					case UsfmTokenType.Unknown:
						Error(token.Marker, Localizer.Str("Unknown marker: {0}"), MessageId.Mark_Unknown);
						open.Add((token, vref));
						break;
					case UsfmTokenType.Character:
					case UsfmTokenType.Note:
						open.Add((token, vref));
						break;
					case UsfmTokenType.End:
						// Closes the nearest open marker with this end marker and drops every
						// marker opened inside it without a report: "\f ... \fk ... \f*" removes
						// both \fk and \f.
						int at = open.FindLastIndex(t => t.token.EndMarker == token.Marker);
						if (at < 0)
							Error(token.Marker, Localizer.Str("Closing marker {0} has no opening marker"), MessageId.Mark_NotOpened);
						else
							open.RemoveRange(at, open.Count - at);
						break;
				}
			}
			EndParagraph();
		}
	}
}
