using System;
using Paratext.Data;

namespace Paratext.InternalShared.ProjectComments
{
	/// <summary>The notes of the projects whose annotations the editor shows.</summary>
	public static class ParatextCommentManager
	{
		/// <summary>Loads the notes of a project (and of its consultant-notes projects) before they are annotated (job J12).</summary>
		public static void Get(ScrText scrText) => throw new NotImplementedException("J12");
	}
}
