using System.Collections.Generic;

namespace PtxUtils
{
	/// <summary>Holds the settings object of type <typeparamref name="T"/> that the application supplies.</summary>
	public static class DataSettings<T> where T : class
	{
		public static T Default { get; private set; }

		public static void Initialize(T settings)
		{
			Default = settings;
		}
	}

	/// <summary>The settings PtxUtils keeps for the application.</summary>
	public interface IPtxUtilsSettings
	{
		SerializableStringDictionary MementoData { get; set; }
		bool UpgradeNeeded { get; set; }
		bool EnableFormSnapping { get; set; }

		/// <summary>Saves the settings, reporting rather than throwing on failure.</summary>
		void SafeSave();
	}

	/// <summary>A string-to-string dictionary for settings.</summary>
	public class SerializableStringDictionary : Dictionary<string, string>
	{
	}
}
