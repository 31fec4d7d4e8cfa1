using System;

namespace NetLoc
{
	/// <summary>A user-interface string to localize: its id and its English text.</summary>
	public class LocKey
	{
		/// <summary>
		/// The id names the string. English is both the text shown without a translation and the
		/// key its translation is looked up by.
		/// </summary>
		public LocKey(string id, string english)
		{
			Id = id;
			English = english;
		}

		public string Id { get; }

		public string English { get; }

		/// <summary>The localized text.</summary>
		public override string ToString() => Localizer.Str(English);
	}

	/// <summary>Marks a method that lists strings (LocKeys) for the localizers to translate.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class LocalizeAttribute : Attribute
	{
	}
}
