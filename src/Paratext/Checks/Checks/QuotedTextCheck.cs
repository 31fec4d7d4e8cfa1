using System.Linq;
using NetLoc;
using Paratext.Data;
using Paratext.Data.Checking;
using PtxUtils;

namespace Paratext.Checks.Checks
{
	/// <summary>
	/// Checks the text marked as quoted (\qt): the marker shows the quotation, so the text holds none of the project's quotation
	/// marks (see <see cref="QuotationCheck"/>).
	/// </summary>
	public class QuotedTextCheck : ScriptureCheckBase
	{
		string[] marks;

		public override Enum<CheckType> Type => CheckType.QuotedText;

		public override CheckDataFormat NeededFormat => CheckDataFormat.TextTokens;

		public override string GetLocalizedCheckName(ChecksDataSource source) => Localizer.Str("Quoted Text");

		public override void Initialize(ChecksDataSource source)
		{
			// The marks of every level, each only once, and opening and closing marks alike.
			marks = QuotationCheck.QuotationMarks(source).SelectMany(level => level).Distinct().ToArray();
		}

		public override void Run(int bookNum, ChecksDataSource source, IRecordCheckError recordError)
		{
			// Only text under \qt is checked, notes included.
			foreach (ITextToken token in source.TextTokens.Where(t => t.CharMarker == "qt"))
			{
				for (int i = 0; i < token.Text.Length; i++)
				{
					// Every position is tested, and the first mark in level order that matches
					// there is the one reported.
					string mark = marks.FirstOrDefault(m => string.CompareOrdinal(token.Text, i, m, 0, m.Length) == 0);
					if (mark != null)
					{
						Record(recordError, token, i, mark.Length, string.Format(Localizer.Str("Quotation mark in text marked as quoted (\\qt): {0}"), mark),
							MessageId.QText_QuoteInside);
					}
				}
			}
		}
	}
}
