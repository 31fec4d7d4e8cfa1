using System.Linq;
using System.Text.RegularExpressions;
using NetLoc;
using Paratext.Data;
using Paratext.Data.Checking;
using PtxUtils;

namespace Paratext.Checks.Checks
{
	/// <summary>
	/// Checks how numbers are written: all their digits together, or after a first group of one to three digits in groups of three
	/// after commas; then a decimal point and digits, if any.
	/// </summary>
	public class NumberCheck : ScriptureCheckBase
	{
		/// <summary>
		/// A candidate number is digit groups joined by single commas or points; a trailing point,
		/// as in "5.", is not part of it.
		/// </summary>
		static readonly Regex _number = new Regex(@"\d+(?:[.,]\d+)*");
		/// <summary>
		/// Valid: "1000", "1,000", "12,345.67" and "3.5". Invalid: "1,00", "1234,567" and
		/// "1.000.000". Unlike most checks here, this one also checks notes.
		/// </summary>
		static readonly Regex _valid = new Regex(@"^(?:\d+|\d{1,3}(?:,\d{3})+)(?:\.\d+)?$");

		public override Enum<CheckType> Type => CheckType.Number;

		public override CheckDataFormat NeededFormat => CheckDataFormat.TextTokens;

		public override string GetLocalizedCheckName(ChecksDataSource source) => Localizer.Str("Numbers");

		public override void Initialize(ChecksDataSource source)
		{
		}

		public override void Run(int bookNum, ChecksDataSource source, IRecordCheckError recordError)
		{
			foreach (ITextToken token in source.TextTokens.Where(t => t.TextType != TextType.Other && t.Text != null))
			{
				foreach (Match number in _number.Matches(token.Text).Cast<Match>().Where(m => !_valid.IsMatch(m.Value)))
					Record(recordError, token, number.Index, number.Length, string.Format(Localizer.Str("Invalid number: {0}"), number.Value), MessageId.Num_Invalid);
			}
		}
	}
}
