using System;

namespace PTLite
{
	/// <summary>
	/// Converts enum values to the strings the page uses and back.
	/// </summary>
	public static class EnumStringly<T> where T : struct, Enum
	{
		public static string Stringify(T value) => value.ToString();

		public static T FromString(string str, T defaultValue)
		{
			// The parse ignores case. IsDefined rejects a string such as "42" that parses to an
			// undefined value. Null, empty or unknown strings give defaultValue.
			return Enum.TryParse(str, true, out T value) && Enum.IsDefined(typeof(T), value) ? value : defaultValue;
		}
	}

	public static class ViewTypeUtils
	{
		public static ViewType ToViewType(this string str) => EnumStringly<ViewType>.FromString(str, ViewType.None);
	}
}
