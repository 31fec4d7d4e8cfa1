using System;
using System.IO;
using System.Net;
using System.Xml;
using PtxUtils;

namespace Paratext.InternalShared.ScriptureEditor
{
	/// <summary>
	/// 	Resolves obtaining URI resources from custom sources, in our case,
	///     from the view source.
	/// </summary>
	public class ScriptureViewXmlResolver : XmlResolver
	{
		private readonly ViewSourceBase scriptureViewSource;
		private readonly XmlUrlResolver xmlUrlResolver;

		public ScriptureViewXmlResolver(ViewSourceBase scriptureViewSource)
		{
			this.scriptureViewSource = scriptureViewSource;
			xmlUrlResolver = new XmlUrlResolver();
		}

		/// <summary>
		/// Credentials are not used by this resolver.
		/// </summary>
		public override ICredentials Credentials
		{
			// The setter discards any credentials.
			set {  /* ignore */ }
		}

		public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
		{
			// On Android and iOS every URI, whatever its scheme, is read from the view source by
			// its local path.
			if (Platform.IsAndroid || Platform.IsIos)
				return scriptureViewSource.GetFileStream(absoluteUri.LocalPath);
			if (scriptureViewSource != null && absoluteUri.Scheme == "view")
			{
				// A Stream request gets the raw file; otherwise the reader carries the URI as base
				// so relative references resolve against it.
				if (ofObjectToReturn?.Name == "Stream")
				{
					// Helps xslt scripting functions that load xml;
					// won't help loading xslt files that import or include.
					return scriptureViewSource.GetFileStream(absoluteUri.LocalPath);
				}
				string fileData = scriptureViewSource.LoadFile(absoluteUri.LocalPath);
				// A missing view file yields null rather than an exception.
				if (fileData == null)
					return null;
				return XmlReader.Create(new StringReader(fileData), null, absoluteUri.AbsoluteUri);
			}
			// Other schemes go to the standard resolver, and any failure there yields an "<empty
			// />" document instead of an exception.
			try
			{
				return xmlUrlResolver.GetEntity(absoluteUri, role, ofObjectToReturn);
			}
			catch (Exception)
			{
				// If there's a problem, punt with an empty Xml site setting
				return XmlReader.Create(new StringReader(@"<empty />"));
			}
		}
	}
}
