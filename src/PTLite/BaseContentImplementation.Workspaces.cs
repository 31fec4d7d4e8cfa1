using System.Collections.Generic;
using Newtonsoft.Json;
using PTLite.jsonInterops;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region workspace layouts
		const string WorkspaceLayoutsFileName = "WorkspaceLayouts.json";

		/// <summary>
		/// Read from the file on every call, so a layout saved elsewhere is seen at once.
		/// </summary>
		Dictionary<string, GlobalState> ReadWorkspaceLayouts() => ReadSettingsFile<GlobalState>(WorkspaceLayoutsFileName);

		/// <summary>The workspaces saved on this device under a layout's name (null when none is saved under it).</summary>
		public virtual GlobalState GetWorkspaces(string layoutName = "") =>
			ReadWorkspaceLayouts().TryGetValue(layoutName ?? "", out var layout) ? layout : null;

		/// <summary>Keeps the workspaces on this device under a layout's name (in the app's settings folder), replacing a layout of that name.</summary>
		public virtual void SaveWorkspaces(string layoutName, GlobalState gs)
		{
			// The whole file is read and rewritten, holding every layout. A null name is the same
			// layout as "".
			var layouts = ReadWorkspaceLayouts();
			layouts[layoutName ?? ""] = gs;
			WriteSettingsFile(WorkspaceLayoutsFileName, layouts);
		}

		/// <summary>Forgets the layout of that name (nothing happens when none is saved under it).</summary>
		public virtual void DeleteWorkspaceLayout(string layoutName)
		{
			var layouts = ReadWorkspaceLayouts();
			// Writes only when something was removed, so deleting an unknown name never creates
			// the file.
			if (layouts.Remove(layoutName ?? ""))
				WriteSettingsFile(WorkspaceLayoutsFileName, layouts);
		}

		/// <summary>The names of the layouts saved on this device, as a JSON array.</summary>
		public virtual string GetUserWorkspaceLayoutNames() => JsonConvert.SerializeObject(ReadWorkspaceLayouts().Keys);
		#endregion
	}
}
