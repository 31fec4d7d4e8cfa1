using System;
using System.Text;

namespace Paratext.Data.ProblemReporter
{
	/// <summary>Writes the details of the product and the platform that go into a problem report.</summary>
	public abstract class ProblemReportDetailsCreator
	{
		/// <summary>
		/// Details come in this order: product, platform, then .NET version.
		/// </summary>
		public string CreateDetails()
		{
			var sb = new StringBuilder();
			AppendProductDetails(sb);
			AppendPlatformDetails(sb);
			AppendDotNetVersion(sb);
			return sb.ToString();
		}

		protected abstract void AppendProductDetails(StringBuilder sb);

		protected abstract void AppendPlatformDetails(StringBuilder sb);

		protected virtual void AppendDotNetVersion(StringBuilder sb)
		{
			// Ends the line with \r\n on every platform.
			sb.AppendFormat("      .NET Version: {0}\r\n", Environment.Version);
		}
	}
}
