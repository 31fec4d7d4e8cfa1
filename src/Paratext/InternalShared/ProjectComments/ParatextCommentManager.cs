using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.ProjectComments;

namespace Paratext.InternalShared.ProjectComments
{
	/// <summary>The notes of the projects whose annotations the editor shows.</summary>
	public static class ParatextCommentManager
	{
		/// <summary>
		/// Project names match regardless of case.
		/// </summary>
		private static readonly Dictionary<string, List<string>> _consultantNotesProjects = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Chooses the consultant-notes projects whose notes are shown with a project.</summary>
		public static void SetConsultantNotesProjects(string project, IEnumerable<string> consultantNotesProjects)
		{
			lock (_consultantNotesProjects)
				_consultantNotesProjects[project] = consultantNotesProjects.ToList();
		}

		/// <summary>The projects whose notes are shown with a project: itself, then the consultant-notes projects chosen for it.</summary>
		public static IEnumerable<ScrText> ProjectsShownWith(ScrText scrText)
		{
			lock (_consultantNotesProjects)
				return new[] { scrText }.Concat((_consultantNotesProjects.TryGetValue(scrText.Name, out List<string> names) ? names : new List<string>())
					.Select(ScrTextCollection.Find).Where(notes => notes != null)).ToList();
		}

		/// <summary>Loads the notes of a project (and of its consultant-notes projects) before they are annotated.</summary>
		public static void Get(ScrText scrText)
		{
			foreach (ScrText notes in ProjectsShownWith(scrText))
				CommentManager.Get(notes);
		}
	}
}
