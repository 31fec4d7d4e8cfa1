using System.Xml.Serialization;
using NetLoc;
using PtxUtils;

namespace Paratext.InternalShared.ScriptureEditor
{
	/// <summary>Lists settings that hold information about how the view is to be processed
	/// </summary>
	public class ScriptureViewSettings
	{
		/// <summary>
		/// Each entry serializes as a separate SecondaryView element.
		/// </summary>
		[XmlElement("SecondaryView")]
		public SecondaryViewSetting[] SecondaryViews;

		/// <summary>
		/// When XmlSerializer reads settings, elements absent from the XML keep these initial
		/// values.
		/// </summary>
		public bool UseMarkerPopup = true;     // Show the usfm marker dropdown menu in the Scripture editor. [true]

		public bool DoMapping = true;

		public bool UserSelectable = true;

		public ViewEditMode EditMode;

		public bool AllowsBackslash = true;
		public bool AllowsEnter = true;
		public bool AllowsAnnotations = true;
		public bool AllowsUsfmInsert = true;

		public bool SmartEnter;

		public bool AllowsInsertComments = true;
		public bool AllowsInsertNotes = true;
		public bool AllowsInsertTables = true;
		public bool AllowsInsertFigures = true;
		public bool AllowsInsertVerseNumbers = true;

		public bool AllowsInsertExtendedNotes;

		public bool AutoVerseNumbers;

		public bool PreserveWhitespace = false;

		public int DisplayOrder;

		public bool StyleDropdownEnabled = true;
	}

	/// <summary>
	/// A description of a secondary view
	/// </summary>
	public class SecondaryViewSetting
	{
		public enum Orientations
		{
			Vertical,
			Horizontal
		}

		/// <summary>
		/// Name is the element text; the other members are attributes, with Orientation defaulting
		/// to Horizontal and Collapsed to true.
		/// </summary>
		[XmlAttribute] public SecondaryViewCategories Category;
		[XmlText] public string Name;
		[XmlAttribute] public Orientations Orientation = Orientations.Horizontal;
		[XmlAttribute] public bool Collapsed = true;
	}
}
