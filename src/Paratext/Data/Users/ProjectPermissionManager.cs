using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Users
{
	/// <summary>
	/// A project's users and what each may edit, kept in its ProjectUsers.xml: a User element for each (Name, Role, AllBooks="true"
	/// when every book), with a Book element for each editable book (Id, and Chapters "1 2 5" when only those) and a Permission
	/// element for each other permission (Type). A project without users restricts no one. An administrator may edit everything,
	/// an observer nothing; a user who isn't on a project with users may edit nothing. Each change is written at once.
	/// </summary>
	public class ProjectPermissionManager : PermissionManager
	{
		public const string FileName = "ProjectUsers.xml";
		private readonly ScrText _scrText;
		private readonly XElement _users;

		public ProjectPermissionManager(ScrText scrText)
		{
			_scrText = scrText;
			// A project without the file starts with no users, so it is unrestricted. Nothing is
			// written until a change.
			_users = scrText.FileManager.ReadXml(FileName) ?? new XElement("ProjectUsers");
		}

		/// <summary>
		/// With no User element, every CanEdit check grants everything.
		/// </summary>
		private bool Restricted => _users.Elements("User").Any();

		private static string CurrentUser => RegistrationInfo.DefaultUser.Name;

		private XElement User(string user) =>
			_users.Elements("User").FirstOrDefault(u => (string)u.Attribute("Name") == (user ?? CurrentUser));

		private XElement Book(XElement user, int bookNum) =>
			user?.Elements("Book").FirstOrDefault(b => Canon.BookIdToNumber((string)b.Attribute("Id")) == bookNum);

		private static List<int> Chapters(XElement book) =>
			((string)book.Attribute("Chapters") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();

		/// <summary>The project's users, in the file's order.</summary>
		public IEnumerable<string> UserNames => _users.Elements("User").Select(u => (string)u.Attribute("Name")).ToList();

		/// <summary>
		/// A missing or unrecognised Role reads as observer; case is ignored.
		/// </summary>
		private static UserRoles Role(XElement user) => System.Enum.TryParse((string)user.Attribute("Role"), true, out UserRoles role) ? role : UserRoles.Observer;

		/// <summary>The user's role, or null when the user isn't on the project.</summary>
		public UserRoles? GetRole(string user) => User(user) == null ? (UserRoles?)null : Role(User(user));

		/// <summary>
		/// In an unrestricted project everyone counts as having a role.
		/// </summary>
		public override bool HaveRoleNotObserver => !Restricted || (GetRole(null) ?? UserRoles.Observer) != UserRoles.Observer;

		/// <summary>Null when the user may edit every book, false when none, true when only the books listed.</summary>
		private bool? BooksListed(XElement user)
		{
			if (!Restricted)
				return null;
			UserRoles role = user == null ? UserRoles.Observer : Role(user);
			if (role == UserRoles.Observer)
				return false;
			// Administrator or AllBooks="true" edits every book; any other role edits only the
			// listed books.
			return role == UserRoles.Administrator || (bool?)user.Attribute("AllBooks") == true ? (bool?)null : true;
		}

		public override bool CanEdit(int bookNum, int chapterNum, string user, PermissionSet permissionSet)
		{
			XElement element = User(user);
			bool? listed = BooksListed(element);
			// Null (every book) or false (none) decides at once.
			if (listed != true)
				return listed == null;
			XElement book = Book(element, bookNum);
			// A Book without Chapters grants any chapter. With Chapters, chapter 0 (the whole
			// book) is refused.
			return book != null && (book.Attribute("Chapters") == null || chapterNum > 0 && Chapters(book).Contains(chapterNum));
		}

		public override bool CanEdit(Enum<PermissionType> permissionType, string user = null)
		{
			XElement element = User(user);
			UserRoles role = element == null ? UserRoles.Observer : Role(element);
			// A user who isn't on a restricted project counts as observer and gets nothing.
			return !Restricted || role == UserRoles.Administrator ||
				role != UserRoles.Observer && element.Elements("Permission").Any(p => (string)p.Attribute("Type") == permissionType.InternalValue);
		}

		/// <summary>The project's books that the user may edit (all or some chapters of).</summary>
		public IEnumerable<int> GetEditableBooks(PermissionSet permissionSet, string user) =>
			_scrText.BooksPresentSet.SelectedBookNumbers.Where(bookNum => GetEditableChapterCount(bookNum, permissionSet, user) != 0).ToList();

		/// <summary>How many chapters of the book the user may edit: -1 for the whole book.</summary>
		public int GetEditableChapterCount(int bookNum, PermissionSet permissionSet, string user)
		{
			// -1 stands for the whole book. Otherwise it is the count of listed chapters: Chapters
			// "1 2 5" gives 3.
			if (CanEdit(bookNum, 0, user, permissionSet))
				return -1;
			XElement book = BooksListed(User(user)) == true ? Book(User(user), bookNum) : null;
			return book == null ? 0 : Chapters(book).Count;
		}

		/// <summary>The chapters of the book that the user may edit.</summary>
		public IEnumerable<int> GetEditableChapters(int bookNum, ScrVers versification, string user, PermissionSet permissionSet)
		{
			if (CanEdit(bookNum, 0, user, permissionSet))
				return Enumerable.Range(1, versification.GetLastChapter(bookNum));
			XElement book = BooksListed(User(user)) == true ? Book(User(user), bookNum) : null;
			return book == null ? new List<int>() : Chapters(book);
		}

		/// <summary>Grants or takes away a whole book (book 0: every book).</summary>
		public void SetPermission(string user, int bookNum, PermissionSet permissionSet, bool granted)
		{
			XElement element = User(user);
			// A user who isn't on the project is left alone; SetRole puts a user on.
			if (element == null)
				return;
			// Book 0 only sets or removes AllBooks. Listed Book elements stay, so taking every
			// book away still leaves them editable.
			if (bookNum == 0)
				element.SetAttributeValue("AllBooks", granted ? "true" : null);
			else
			{
				// Removing first keeps one Book element per book; granting a whole book drops any
				// Chapters list.
				Book(element, bookNum)?.Remove();
				if (granted)
					element.Add(new XElement("Book", new XAttribute("Id", Canon.BookNumberToId(bookNum))));
			}
			Save();
		}

		/// <summary>Grants or takes away one chapter of a book.</summary>
		public void SetPermission(string user, int bookNum, int chapterNum, ScrVers versification, PermissionSet permissionSet, bool granted)
		{
			XElement element = User(user);
			if (element == null)
				return;
			XElement book = Book(element, bookNum);
			// A whole book is spread into its chapters so that one can be taken out: a 3-chapter
			// book losing chapter 2 becomes "1 3".
			List<int> chapters = book == null ? new List<int>() :
				book.Attribute("Chapters") == null ? Enumerable.Range(1, versification.GetLastChapter(bookNum)).ToList() : Chapters(book);
			// Remove then add keeps each chapter once.
			chapters.Remove(chapterNum);
			if (granted)
				chapters.Add(chapterNum);
			book?.Remove();
			// A book with no chapters left loses its element, because a Book without Chapters
			// would mean the whole book. Granting every chapter one by one still keeps a list.
			if (chapters.Count > 0)
				element.Add(new XElement("Book", new XAttribute("Id", Canon.BookNumberToId(bookNum)), new XAttribute("Chapters", string.Join(" ", chapters.OrderBy(c => c)))));
			Save();
		}

		/// <summary>Grants or takes away a permission beside the books.</summary>
		public void SetPermission(string user, Enum<PermissionType> permissionType, bool granted)
		{
			XElement element = User(user);
			if (element == null)
				return;
			// Every copy of the type is removed first, so at most one remains.
			element.Elements("Permission").Where(p => (string)p.Attribute("Type") == permissionType.InternalValue).Remove();
			if (granted)
				element.Add(new XElement("Permission", new XAttribute("Type", permissionType.InternalValue)));
			Save();
		}

		/// <summary>Puts a user on the project with a role (no books), or gives a user already there the role.</summary>
		public void SetRole(string user, UserRoles role)
		{
			XElement element = User(user);
			if (element == null)
				_users.Add(element = new XElement("User", new XAttribute("Name", user)));
			// Stored as the enum's name; Role reads it back ignoring case.
			element.SetAttributeValue("Role", role.ToString());
			Save();
		}

		/// <summary>Takes a user and the user's permissions off the project.</summary>
		public void RemoveUser(string user)
		{
			User(user)?.Remove();
			// Saved even when the user wasn't there.
			Save();
		}

		/// <summary>
		/// Writes the whole file each time; every change goes through here.
		/// </summary>
		private void Save() => _scrText.FileManager.WriteAllText(FileName, _users.ToString());
	}
}
