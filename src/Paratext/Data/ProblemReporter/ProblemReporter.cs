namespace Paratext.Data.ProblemReporter
{
	/// <summary>
	/// Its one property is null until the platform sets it.
	/// </summary>
	public static class ProblemReporter
	{
		/// <summary>Writes the product and platform details of problem reports; the platform sets it.</summary>
		public static ProblemReportDetailsCreator ProblemReportDetailsCreator { get; set; }
	}
}
