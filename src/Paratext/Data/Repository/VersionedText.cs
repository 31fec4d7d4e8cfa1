using System.Collections.Generic;
using Paratext.Data.Users;

namespace Paratext.Data.Repository
{
	/// <summary>A project kept in its Mercurial repository (the project's folder): its revisions and its commits.</summary>
	public class VersionedText
	{
		public VersionedText(ScrText scrText)
		{
			ScrText = scrText;
		}

		/// <summary>
		/// Revisions and commits go through this project's folder on each use; nothing of the
		/// repository is kept here.
		/// </summary>
		public ScrText ScrText { get; }

		/// <summary>The repository's folder.</summary>
		public string Repository => ScrText.Directory;

		/// <summary>The name commits are made under: the registered user's, or "Unregistered".</summary>
		public static string User => string.IsNullOrEmpty(RegistrationInfo.DefaultUser.Name) ? "Unregistered" : RegistrationInfo.DefaultUser.Name;

		/// <summary>The revisions, newest first (none before the first commit).</summary>
		public List<HgRevision> Revisions => Hg.Default.GetRevisions(Repository);

		/// <summary>Commits the project's changes with a message (the repository is made at the first commit); false when nothing changed.</summary>
		public bool Commit(string message) => Hg.Default.Commit(Repository, User, message);

		/// <summary>Commits as <see cref="Commit(string)"/> does (the flags of a desktop commit change nothing here).</summary>
		public bool Commit(string message, bool flag1, bool flag2) => Commit(message);
	}

	/// <summary>Gives the versioned text of a project.</summary>
	public static class VersioningManager
	{
		/// <summary>
		/// Each call makes a new VersionedText that holds only the project, so any two made for one
		/// project act alike.
		/// </summary>
		public static VersionedText Get(ScrText scrText) => new VersionedText(scrText);
	}
}
