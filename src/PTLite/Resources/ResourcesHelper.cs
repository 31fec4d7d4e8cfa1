/*
 * Reads text files embedded in this assembly as manifest resources and exposes the base HTML page
 * and the stylesheet as strings.
 */
using System;
using System.IO;
using System.Reflection;

namespace PTLite.Resources
{
	public class ResourcesHelper
	{
		public static ResourcesHelper Default = new ResourcesHelper();


		public string ResourcesNameToString(string name)
		{
			var assembly = GetType().GetTypeInfo().Assembly;
			var resourceStream = assembly.GetManifestResourceStream(name);
			using (StreamReader reader = new StreamReader(resourceStream))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Each access reads the embedded resource again; nothing is cached.
		/// </summary>
		public String BaseHtml => ResourcesNameToString("PTLite.Resources.Base.html");
		public String StylesCss => ResourcesNameToString("PTLite.Resources.styles.css");
	}
}
