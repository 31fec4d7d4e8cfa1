using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using PtxUtils.Files;

namespace PtxUtils
{
	/// <summary>Saves objects as XML.</summary>
	public static class Memento
	{
		/// <summary>The object that an XML text (as SetXml writes it) describes; a new one with its defaults for no text.</summary>
		public static T FromXmlString<T>(string xml) where T : new()
		{
			// Blank or whitespace-only text gives defaults instead of an XML error.
			if (string.IsNullOrWhiteSpace(xml))
				return new T();
			using (var reader = new StringReader(xml))
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
		}

		/// <summary>The object an XML file describes.</summary>
		public static T GetXml<T>(string path) where T : new() => FromXmlString<T>(File.ReadAllText(path));

		public static XmlSerializer CreateXmlSerializer(System.Type type) => new XmlSerializer(type);

		/// <summary>Serializes <paramref name="obj"/> to an XML file at <paramref name="path"/>, creating its folder.</summary>
		public static void SetXml(object obj, string path)
		{
			// A bare file name has no folder, so nothing is created and the path stays relative.
			string folder = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(folder))
				Directory.CreateDirectory(folder);
			// The runtime type is used, so a derived object keeps its own members.
			var serializer = new XmlSerializer(obj.GetType());
			// UTF-8 without a byte order mark.
			var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
			// A serialization failure leaves the previous file as it was; after success, its
			// former contents remain as .bak.
			BackupFileUtils.WriteFileCreatingBackup(path, file =>
			{
				using (XmlWriter writer = XmlWriter.Create(file, settings))
					serializer.Serialize(writer, obj);
			});
		}
	}
}
