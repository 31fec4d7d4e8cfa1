using System.Globalization;

namespace PtxUtils.CSS
{
	/// <summary>Writes colours as HTML and CSS give them.</summary>
	public static class ColorTranslator
	{
		/// <summary>The colour as "#rrggbb".</summary>
		public static string ToHtml(RgbColor color)
		{
			// Each component is written as two lowercase hex digits, e.g. R=10, G=255, B=0 gives
			// "#0aff00".
			return string.Format(CultureInfo.InvariantCulture, "#{0:x2}{1:x2}{2:x2}", color.R, color.G, color.B);
		}
	}
}
