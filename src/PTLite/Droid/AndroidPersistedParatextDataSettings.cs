/*
 * Keeps string settings in a dictionary that is read once from a JSON file in the app's data
 * folder. Every set rewrites the whole file. The two registration properties go through the
 * private indexer, using their own names as keys.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Paratext.Data;
using Xamarin.Forms;

namespace PTLite.Droid
{
	/// <summary>Paratext's settings, kept in the app's settings folder.</summary>
	internal class AndroidPersistedParatextDataSettings : IParatextDataSettings
	{
		readonly string _path = Path.Combine(Forms.Context.ApplicationInfo.DataDir, "files", "settings", "ParatextDataSettings.json");
		readonly Dictionary<string, string> _values;

		public AndroidPersistedParatextDataSettings()
		{
			// With no file yet, the table starts empty. The file is not read again, so later
			// changes made to it by others aren't seen.
			_values = File.Exists(_path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(_path)) : new Dictionary<string, string>();
		}

		string this[string key]
		{
			// A key that was never set reads as null.
			get => _values.TryGetValue(key, out string value) ? value : null;
			set
			{
				_values[key] = value;
				// The settings folder may not exist on the first save; CreateDirectory does
				// nothing if it already does.
				Directory.CreateDirectory(Path.GetDirectoryName(_path));
				File.WriteAllText(_path, JsonConvert.SerializeObject(_values));
			}
		}

		public string RegistrationName
		{
			get => this[nameof(RegistrationName)];
			set => this[nameof(RegistrationName)] = value;
		}

		public string RegistrationCode
		{
			get => this[nameof(RegistrationCode)];
			set => this[nameof(RegistrationCode)] = value;
		}
	}
}
