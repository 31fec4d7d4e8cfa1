namespace PtxUtils
{
	/// <summary>The non-generic side of <see cref="Enum{T}"/>: callers name it so that "Enum" means PtxUtils' and not System's.</summary>
	public static class Enum
	{
	}
}
