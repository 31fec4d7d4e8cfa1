namespace PtxUtils
{
	/// <summary>
	/// The product is taken as long, so 100 * part can't overflow. For example, 1 of 3 gives 33.
	/// </summary>
	public static class MathUtils
	{
		/// <summary>How many hundredths of <paramref name="whole"/> <paramref name="part"/> is, rounded down (0 of nothing).</summary>
		public static int CalcPercent(int part, int whole) => whole == 0 ? 0 : (int)(100L * part / whole);
	}
}
