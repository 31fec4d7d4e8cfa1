using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace PTLite.Launcher
{
	/// <summary>
	/// dotnet run --project example -- DEVICE_DIR
	/// Reads calls from standard input, one a line, as a JSON array [action, simpleData, json], and prints every script sent to the page;
	/// at the end of the input it waits for the answers of the calls still under way.
	/// A line "pick PATH" picks the file at PATH in the device's file picker: the one the app opened (request 33, the font
	/// picker) if it waits, else the page's image input's; a line "cancel ID" cancels the call of that callback id. A line "folder PATH" picks the
	/// folder at PATH in the folder picker the app opened (request 34; "folder" alone cancels it); a line "wait" waits for the
	/// answers of the calls under way.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: dotnet run --project example -- DEVICE_DIR");
				return 2;
			}
			Directory.CreateDirectory(args[0]);
			using (Launcher launcher = Launcher.Start(Path.GetFullPath(args[0]), Console.WriteLine))
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					if (string.IsNullOrWhiteSpace(line))
						continue;
					if (line.StartsWith("cancel "))
					{
						launcher.Cancel(line.Substring(7).Trim());
						continue;
					}
					if (line.StartsWith("pick "))
					{
						if (!launcher.PickFile(line.Substring(5).Trim()))
							Console.Error.WriteLine("the picker handed back no file");
						continue;
					}
					if (line == "wait")
					{
						launcher.WaitForCalls();
						continue;
					}
					if (line == "folder" || line.StartsWith("folder "))
					{
						if (!launcher.PickFolder(line.Substring(6).Trim()))
							Console.Error.WriteLine("no folder picker is open");
						continue;
					}
					try
					{
						JArray call = JArray.Parse(line);
						launcher.Call((string)call[0], Text(call, 1), Text(call, 2));
					}
					catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is InvalidCastException)
					{
						Console.Error.WriteLine($"not a call [action, simpleData, json]: {e.Message}");
					}
				}
				launcher.WaitForCalls();
			}
			return 0;
		}

		static string Text(JArray call, int index)
		{
			if (call.Count <= index)
				return "";
			if (call[index].Type == JTokenType.Null)
				return null;
			return call[index].Type == JTokenType.String ? (string)call[index] : call[index].ToString(Newtonsoft.Json.Formatting.None);
		}
	}
}
