using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PtxUtils
{
	/// <summary>Holds the settings object of type <typeparamref name="T"/> that the application supplies.</summary>
	public static class DataSettings<T> where T : class
	{
		public static T Default { get; private set; }

		public static void Initialize(T settings)
		{
			// Replaces any earlier settings; Default stays null until this is called.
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

	/// <summary>A string-to-string dictionary for settings, kept in XML as &lt;item key="..."&gt;value&lt;/item&gt; elements.</summary>
	public class SerializableStringDictionary : Dictionary<string, string>, IXmlSerializable
	{
		public XmlSchema GetSchema() => null;

		public void ReadXml(XmlReader reader)
		{
			// This must be read before ReadStartElement moves on. An empty element has no end tag,
			// so ReadEndElement would fail on it.
			bool empty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (empty)
				return;
			while (reader.MoveToContent() == XmlNodeType.Element)
			{
				// A later item with the same key overwrites the earlier one. An item without a key
				// attribute gives a null key, which the indexer rejects.
				string key = reader.GetAttribute("key");
				this[key] = reader.ReadElementContentAsString();
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Only the items are written here; the enclosing element is written by the serializer.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			foreach (KeyValuePair<string, string> item in this)
			{
				writer.WriteStartElement("item");
				writer.WriteAttributeString("key", item.Key);
				writer.WriteString(item.Value);
				writer.WriteEndElement();
			}
		}
	}
}
