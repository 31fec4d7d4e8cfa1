using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Users;
using PTLite.jsonInterops;
using PtxUtils;
using SharedNonPortable;
using SIL.Scripture;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region permissions, users and roles
		/// <summary>True when the current user may edit the project's biblical term renderings.</summary>
		public virtual bool HasRenderingsPermission(string projectName) => CanEdit(new PermissionCheck { project = projectName, permissionType = "Renderings" });

		/// <summary>
		/// True when the current user may edit: with a permission type (Renderings, Spellings, TermsList, Passages, Progress...) what
		/// it names, else the book (the whole book without a chapter) or chapter of the project; never a resource.
		/// </summary>
		public virtual bool CanEdit(PermissionCheck check)
		{
			ScrText scrText = ScrTextCollection.Find(check.project);
			// Without a permission type the check is about books, so an unknown project goes on to
			// CanSaveChapter rather than stopping here.
			if (string.IsNullOrEmpty(check.permissionType))
				return CanSaveChapter(check.project, check.book, check.chapter);
			// An unknown project or a resource is never editable by type.
			return scrText != null && !scrText.IsResourceProject && scrText.Permissions.CanEdit(new Enum<PermissionType>(check.permissionType));
		}

		/// <summary>Each user of the project: role, whether every book, the editable books ("GEN MAT[1, 3-5] ") and other permissions.</summary>
		public virtual IEnumerable<UserPermissions> GetUserPermissions(string project)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			// An unknown project gives null, not an empty list.
			if (scrText == null)
				return null;
			var users = new ProjectUsers(scrText);
			return scrText.Permissions.UserNames.Select(user => new UserPermissions
			{
				regName = user,
				role = scrText.Permissions.GetRole(user).ToString(),
				allBooks = users.AllBooks(user),
				editableBooks = users.GetUsersEditableBooks(user),
				otherPermissions = users.GetUsersOtherPermissions(user),
			}).ToList();
		}

		/// <summary>The types of every permission beside the books.</summary>
		public virtual IEnumerable<string> GetAllOtherPermissions() => ProjectUsers.GetAllOtherPermissions();

		/// <summary>Writes each user's role, books and other permissions (a user not yet on the project is added).</summary>
		public virtual void SetUserPermissions(string project, IEnumerable<UserPermissions> permissions)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			var users = new ProjectUsers(scrText);
			foreach (UserPermissions user in permissions)
			{
				// The role comes first, which puts a new user on the project before the books are
				// written. A role that doesn't parse throws, after earlier users in the list were
				// already written.
				scrText.Permissions.SetRole(user.regName, ParseRole(user.role));
				// Null books mean no books, and null other permissions mean none.
				users.SetUserEditableBooks(user.regName, user.editableBooks ?? "");
				users.SetAllBooks(user.regName, user.allBooks);
				users.SetUsersOtherPermissions(user.regName, user.otherPermissions ?? new string[0]);
			}
		}

		/// <summary>Puts a user on the project as a translator with no books and a translator's other permissions; the reason when it can't.</summary>
		public virtual string AddUserToProject(string project, string user)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			if (string.IsNullOrWhiteSpace(user))
				return "A user needs a name";
			// A name that isn't a user gets null from GetRole.
			if (scrText.Permissions.GetRole(user) != null)
				return $"{user} is already a user of {project}";
			scrText.Permissions.SetRole(user, UserRoles.Translator);
			var users = new ProjectUsers(scrText); // first: its static constructor adds PTLite's own permissions to AllPermissions
			users.SetUsersOtherPermissions(user, PermissionManager.AllPermissions.Where(p => p.IsDefaultFor(UserRoles.Translator)).Select(p => p.Type.InternalValue));
			return null;
		}

		/// <summary>Takes a user of the project off it, with the user's permissions.</summary>
		public virtual void RemoveUserFromProject(string project, string user)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			// A name that isn't a user is refused rather than ignored.
			if (scrText.Permissions.GetRole(user) == null)
				throw new ArgumentException($"{user} is not a user of {project}");
			scrText.Permissions.RemoveUser(user);
		}

		/// <summary>Gives a user of the project another role (Administrator, Translator, Consultant or Observer).</summary>
		public virtual void ChangeUserRole(string project, string user, string role)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			if (scrText.Permissions.GetRole(user) == null)
				throw new ArgumentException($"{user} is not a user of {project}");
			scrText.Permissions.SetRole(user, ParseRole(role));
		}

		/// <summary>
		/// Case is ignored. IsDefined refuses numbers that TryParse accepts: "99" parses to
		/// (UserRoles)99 but names no role.
		/// </summary>
		static UserRoles ParseRole(string role) =>
			System.Enum.TryParse(role, true, out UserRoles parsed) && System.Enum.IsDefined(typeof(UserRoles), parsed) ? parsed : throw new ArgumentException($"No role {role}");
		#endregion
	}
}
