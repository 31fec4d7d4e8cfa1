/*
 * Provides the one shared source of Scripture views, read from the "Views" folder under the
 * settings directory and from the standard views that the base class adds. GetDefaultScriptureView
 * looks up five named views on its first call and keeps them. It then picks one of them from the
 * project's settings and the verse's book.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetLoc;
using Paratext.Data;
using SIL.Scripture;

namespace Paratext.InternalShared.ScriptureEditor
{
	/// <summary>
	/// This class organizes all of the scripture views
	/// </summary>
	public sealed class ScriptureViewSource : ViewSourceBase
	{
		public static readonly ScriptureViewSource Instance;
		private ScriptureView defaultReadonlyScriptureView;
		private ScriptureView defaultEditableScriptureView;
		private ScriptureView defaultStudyBibleScriptureView;
		private ScriptureView defaultStudyBibleScriptureViewInAttachmentMode;
		private ScriptureView defaultModuleView;

		static ScriptureViewSource()
		{
			// When no settings directory is set, Instance stays null.
			if (String.IsNullOrEmpty(ScrTextCollection.SettingsDirectory))
				return;         // To support testing where some components are not expected to be complete in the test environment.

			Instance = new ScriptureViewSource(new List<string> { Path.Combine(ScrTextCollection.SettingsDirectory, "Views") });
		}

		private ScriptureViewSource(List<string> directories)
			: base(true, new List<string>(), directories)
		{
		}

		protected override string DefaultViewName { get { return "Standard"; } }

		public ScriptureView GetDefaultScriptureView(ScrText scrText, VerseRef vref)
		{
			// All five fields are filled together, so checking one field shows whether the lookup
			// has run. GetViewByName falls back to the default view for unknown names.
			if (defaultEditableScriptureView == null)
			{
				defaultEditableScriptureView = GetViewByName("Standard");
				defaultReadonlyScriptureView = GetViewByName("Formatted");
				defaultStudyBibleScriptureView = GetViewByName("Study Bible");
				defaultModuleView = GetViewByName("Standard Specification");
				defaultStudyBibleScriptureViewInAttachmentMode = GetViewByName("Study Bible Additions");
			}

			// The Study Bible checks come first, so they win over any module association.
			if (scrText.Settings.IsStudyBible)
				return defaultStudyBibleScriptureView;

			if (scrText.Settings.IsStudyBibleAdditions)
				return defaultStudyBibleScriptureViewInAttachmentMode;

			// The module view is chosen only for a non-default reference whose book has an
			// associated module.
			if (!vref.IsDefault && scrText.Settings.BibleModuleAssociations.GetAssociatedModule(vref.BookNum) != null)
				return defaultModuleView;

			return scrText.Settings.Editable ? defaultEditableScriptureView : defaultReadonlyScriptureView;
		}

		[Localize]
		private static List<LocKey> FindScriptureViewLocKeys()
		{
			return Instance.GetAllViews().Select(view => view.NameLocKey).ToList();
		}
	}
}
