using PTLite.jsInterops;
using PTLite.jsonInterops;
using PTLite.Resources;
using System;

namespace PTLite
{
    /// <summary>
    /// Values that differ by platform; nothing here fills them, so strings stay null and the bool
    /// stays false until assigned.
    /// </summary>
    public class PlatformDefaults
    {
		/// <summary>Use to set platform specific Javascript</summary>
		public String PlatformSpecificJavascript { get; set; }

		/// <summary>Use to set the default behavior of markers if they are enabled or not in appSettings.editing.markers</summary>
		public bool DefaultToAllowingEditingMarkers { get; set; }

		/// <summary>Use to set the default font scale of the website TextBox, e.g. "0.9"</summary>
		public String DefaultFontScale { get; set; }

		public string AutoCorrect { get; set; }
    }
}
