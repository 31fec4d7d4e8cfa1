using System.Xml.Linq;

namespace PtxUtils.Xml
{
	/// <summary>
	/// A missing attribute casts to null, which becomes "".
	/// </summary>
	public static class XmlExtensions
	{
		/// <summary>The value of the element's attribute; "" when it has none.</summary>
		public static string GetAttribute(this XElement element, string name) => (string)element.Attribute(name) ?? "";
	}
}
