// Stand-in for the Digital Bible Library (DBL), the server that lists the resources a user may install and hands them
// out. It lists the resource files (.p8z: zips of a resource's project folder) of the folder it is given, each with what
// its Settings.xml and DBLResourceSettings.xml say, at GET /resources, and sends a file at GET /resources/NAME.p8z.
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Xml.Linq;

namespace PTLite.Servers
{
	/// <summary>The DBL's stand-in: the resources of a folder, listed and sent.</summary>
	public sealed class DblServer : LoopbackServer
	{
		readonly string _folder;

		public DblServer(int port, string folder)
			: base(port)
		{
			_folder = folder;
		}

		protected override (int status, string body) Answer(HttpListenerRequest request)
		{
			if (request.HttpMethod != "GET" || request.Url.AbsolutePath.TrimEnd('/') != "/resources")
				return (404, "{\"error\":\"not found\"}");
			return (200, JsonSerializer.Serialize(Directory.EnumerateFiles(_folder, "*.p8z").Select(Describe).ToList()));
		}

		protected override (int status, byte[] body) AnswerBytes(HttpListenerRequest request)
		{
			string path = WebUtility.UrlDecode(request.Url.AbsolutePath);
			string file = Path.Combine(_folder, Path.GetFileName(path));
			if (request.HttpMethod == "GET" && path == "/resources/" + Path.GetFileName(path) && file.EndsWith(".p8z") && File.Exists(file))
				return (200, File.ReadAllBytes(file));
			return base.AnswerBytes(request);
		}

		/// <summary>A resource as the list gives it: its name, full name, language, kind (the TranslationInfo's type) and revision.</summary>
		static object Describe(string file)
		{
			using (ZipArchive zip = ZipFile.OpenRead(file))
			{
				XElement Read(string name)
				{
					using (Stream stream = zip.GetEntry(name)?.Open())
						return stream == null ? null : XElement.Load(stream);
				}
				XElement settings = Read("Settings.xml");
				return new
				{
					name = Path.GetFileNameWithoutExtension(file),
					fullName = settings?.Element("FullName")?.Value,
					languageName = settings?.Element("Language")?.Value,
					type = (settings?.Element("TranslationInfo")?.Value ?? "").Split(':')[0],
					revision = int.TryParse(Read("DBLResourceSettings.xml")?.Element("Revision")?.Value, out int revision) ? revision : 0,
				};
			}
		}
	}
}
