using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using PtxUtils;
using NetLoc;

namespace Paratext.InternalShared.ScriptureEditor
{
	/// <summary>The class processes a scripture view. It has an XHTML/xslt translate from USFM to the
	/// proper format.  It also has a CSS which is used to display the properly viewed USFM text.
	/// </summary>
	public class ScriptureView
	{
		public const string rubyViewName = "Ruby Glossing";
		private XslCompiledTransform cachedXslForward;
		private XslCompiledTransform cachedXslReverse;
		public readonly string Name;
		public readonly string XsltForward;
		public readonly string XsltReverse;
		public readonly string Css;
		/// <summary>
		/// This resolver is used when a transform is compiled, so it must be set before the first
		/// CompiledXsl access.
		/// </summary>
		public XmlResolver XmlResolver = new XmlUrlResolver();
		public readonly ScriptureViewSettings Settings;

		public ViewSourceBase ViewSource;

		public ScriptureView(string name, string xsltForward, string xsltReverse, string css, ScriptureViewSettings settings)
		{
			Name = name;
			XsltForward = xsltForward;
			XsltReverse = xsltReverse;
			Css = css;
			Settings = settings;
		}

		/// <summary>
		/// The transform is compiled once on first access and then cached; if compiling throws,
		/// nothing is cached and the next access tries again.
		/// </summary>
		[XmlIgnore]
		public XslCompiledTransform CompiledXslForward => cachedXslForward ?? (cachedXslForward = CompileXsl(XsltForward));

		/// <summary>
		/// Returns null when the view has no reverse transform, i.e. it is not Editable.
		/// </summary>
		[XmlIgnore]
		public XslCompiledTransform CompiledXslReverse => (XsltReverse == null || cachedXslReverse != null)
			? cachedXslReverse
			: (cachedXslReverse = CompileXsl(XsltReverse));

		public static string ScriptureBaseCSS
		{
			get
			{
				// The resource is read afresh on every access and is located by ScriptureView's
				// namespace.
				var assembly = Assembly.GetExecutingAssembly();
				using (var sr = new StreamReader(assembly.GetManifestResourceStream(typeof(ScriptureView), "ScriptureBase.css")))
				{
					return sr.ReadToEnd();
				}
			}
		}

		public bool IsModuleSpecification => Name == "Standard Specification" || Name == "Unformatted Specification";

		public bool IsModuleOutput => Name == "Standard Output" || Name == "Preview Output";

		public bool IsRubyView => Name == rubyViewName;

		public LocKey NameLocKey => new LocKey("ScriptureView." + Name, Name);

		/// <summary>
		/// Views are equal by Name alone, which GetHashCode matches.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is ScriptureView && ((ScriptureView)obj).Name == Name;
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		/// <summary>True if text in the view can (in principle) be edited.</summary>
		public bool Editable => XsltReverse != null;

		private XslCompiledTransform CompileXsl(string xslString)
		{
			var xslTransform = new XslCompiledTransform();

			try
			{
				// Scripting is kept off on Android and iOS.
				var xsltSettings = XsltSettings.TrustedXslt;
				// On Android and iOS we can't use the scripting feature,
				// since they can't support an Extension Language Engine
				// for the Microsoft C# language compiler.
				xsltSettings.EnableScript = !Platform.IsAndroid && !Platform.IsIos;

				XmlReader reader = XmlReader.Create(new StringReader(xslString));
				xslTransform.Load(reader, xsltSettings, XmlResolver);
			}
			catch (XsltException ex)
			{
				Trace.TraceError("Error in transform for {0} at line {1} ({2}): {3}",
					Name, ex.LineNumber, ex.LinePosition, ex.Message);
				// Compile errors are traced with their position, then rethrown as
				// ArgumentException with the XSLT error as inner exception.
				throw new ArgumentException("Invalid view transform", ex);
			}
			return xslTransform;
		}
	}
}
