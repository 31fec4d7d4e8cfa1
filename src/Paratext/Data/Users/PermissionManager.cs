using System.Collections.Generic;
using PtxUtils;

namespace Paratext.Data.Users
{
	/// <summary>The permissions a project grants beside its books and chapters (an open set: PTLite adds its own).</summary>
	public sealed class PermissionType
	{
		public static readonly Enum<PermissionType> TermsList = new Enum<PermissionType>("TermsList");
		public static readonly Enum<PermissionType> Renderings = new Enum<PermissionType>("Renderings");
		public static readonly Enum<PermissionType> Spellings = new Enum<PermissionType>("Spellings");
		public static readonly Enum<PermissionType> Passages = new Enum<PermissionType>("Passages");
		public static readonly Enum<PermissionType> Progress = new Enum<PermissionType>("Progress");

		/// <summary>
		/// Private: there are no instances; the class only types its Enum values.
		/// </summary>
		private PermissionType()
		{
		}
	}

	/// <summary>What a book or chapter permission is checked for. A project keeps one set of book and chapter permissions, which each of these checks.</summary>
	public enum PermissionSet
	{
		Paratext,
		ParatextFull,
		Write,
	}

	/// <summary>A user's role in a project.</summary>
	public enum UserRoles
	{
		/// <summary>
		/// These values index PermissionInfo's defaults, so reordering or inserting a role changes
		/// what IsDefaultFor answers.
		/// </summary>
		Observer,
		Consultant,
		Translator,
		Administrator,
	}

	/// <summary>A permission beside the books: its type, its name and description, and whether a new user of a role gets it.</summary>
	public class PermissionInfo
	{
		private readonly bool[] _defaultForRole;

		public PermissionInfo(Enum<PermissionType> type, string name, string description, bool translatorDefault, bool consultantDefault,
			bool observerDefault)
		{
			Type = type;
			Name = name;
			Description = description;
			// Indexed by (int)UserRoles, so this order must follow the enum (Observer 0,
			// Consultant 1, Translator 2, Administrator 3), which is the reverse of the
			// parameters. An administrator always gets it.
			_defaultForRole = new[] { observerDefault, consultantDefault, translatorDefault, true };
		}

		public Enum<PermissionType> Type { get; }

		public string Name { get; }

		public string Description { get; }

		/// <summary>True when a user given this role gets the permission (an administrator has every permission).</summary>
		public bool IsDefaultFor(UserRoles role) => _defaultForRole[(int)role];
	}

	/// <summary>Who may edit what in a project: the current user when no user is named.</summary>
	public abstract class PermissionManager
	{
		/// <summary>
		/// By default only an administrator gets the terms list; a translator also gets the other
		/// four. Consultants and observers get none.
		/// </summary>
		private static readonly List<PermissionInfo> allPermissionList = new List<PermissionInfo>
		{
			new PermissionInfo(PermissionType.TermsList, "Biblical Terms List", "Edit the project's biblical terms list", false, false, false),
			new PermissionInfo(PermissionType.Renderings, "Renderings", "Edit biblical term renderings", true, false, false),
			new PermissionInfo(PermissionType.Spellings, "Spellings", "Approve spellings", true, false, false),
			new PermissionInfo(PermissionType.Passages, "Parallel Passages", "Approve parallel passages", true, false, false),
			new PermissionInfo(PermissionType.Progress, "Progress", "Mark project progress", true, false, false),
		};

		/// <summary>Every permission beside the books.</summary>
		public static IEnumerable<PermissionInfo> AllPermissions => allPermissionList;

		/// <summary>True when the user may edit the chapter (chapter 0: the whole book; book 0: every book).</summary>
		public abstract bool CanEdit(int bookNum, int chapterNum, string user, PermissionSet permissionSet);

		/// <summary>True when the user has a permission beside the books.</summary>
		public abstract bool CanEdit(Enum<PermissionType> permissionType, string user = null);

		/// <summary>True when the current user has a role in the project, other than observer.</summary>
		public abstract bool HaveRoleNotObserver { get; }
	}
}
