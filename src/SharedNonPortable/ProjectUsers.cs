using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Paratext.Data;
using Paratext.Data.Users;
using PtxUtils;
using SIL.Reflection;
using SIL.Scripture;
using PTLite.jsonInterops;
using SIL.Extensions;

namespace SharedNonPortable
{
	internal class ProjectUsers
	{
		/// <summary>
		/// Runs once per app domain before first use, so the three permission types are added only
		/// once. They are appended to PermissionManager's private list through reflection.
		/// </summary>
		static ProjectUsers()
		{
			// Add missing permissions
			var editMarkersPermission = new Enum<PermissionType>("EditMarkers");
			var formattedViewPermission = new Enum<PermissionType>("FormattedView");
			var unformattedViewPermission = new Enum<PermissionType>("UnformattedView");
			var permissionList = (List<PermissionInfo>)ReflectionHelper.GetField(typeof(PermissionManager), "allPermissionList");
			permissionList.Add(new PermissionInfo(editMarkersPermission, "Edit Markers", "", true, true, true));
			permissionList.Add(new PermissionInfo(formattedViewPermission, "Formatted View", "", true, true, true));
			permissionList.Add(new PermissionInfo(unformattedViewPermission, "Unformatted View", "", true, true, true));
		}

        public ProjectUsers(ScrText scrText)
		{
			_scrText = scrText;
			// Every member below uses this unchecked, so they need a project whose Permissions is
			// a ProjectPermissionManager.
			_projectPermissionManager = _scrText.Permissions as ProjectPermissionManager; // null for a filtered project
		}

		public bool AllBooks(string reguser)
		{
			// Book 0, chapter 0 is the all-books entry that SetAllBooks also writes.
			return _projectPermissionManager.CanEdit(0, 0, reguser, PermissionSet.ParatextFull);
		}

		string SummarizeBook(int bookNum, string userName)
		{
			string idString = Canon.BookNumberToId(bookNum);
			// -1 is taken to mean the whole book is editable, so only the ID is returned, e.g.
			// "GEN". Otherwise the editable chapters follow in brackets.
			if (_projectPermissionManager.GetEditableChapterCount(bookNum, PermissionSet.Paratext, userName) == -1)
				return idString;

			string editableChapters = _projectPermissionManager.GetEditableChapters(bookNum, _scrText.Settings.Versification,
				userName, PermissionSet.ParatextFull).CreateRangeString(chapterNum => chapterNum.ToString());
			return string.Format("{0}[{1}]", idString, editableChapters);
		}

		/// <summary>editable books, separated by space.
		/// Note that Text or Audio doesn't matter.</summary>
		public string GetUsersEditableBooks(string reguser)
		{
			var bld = new System.Text.StringBuilder();
			foreach (int bookNum in _projectPermissionManager.GetEditableBooks(PermissionSet.Paratext, reguser))
			{
				bld.Append(SummarizeBook(bookNum, reguser));
				bld.Append(" ");	// Unnecessary at end, but easier on here than in PHP when summarizing.
			}
			return bld.ToString();
		}

		/// <summary>
		/// Takes a string of editable books, separated by space
		/// </summary>
		/// <param name="editableString">
		/// A list of space separated, 3-letter book abbreviations
		/// indicating which books the user should be able to edit. Also accepts chapter lists.
		/// </param>
		public void SetUserEditableBooks(string reguser, string editableString)
		{
			// Note words may be separated by comma / space
			var wordSpaceRegEx = new Regex("(?<!,) ");
			// book list is words separated by single space without a comma on the left
			// format is BBB or BBB[c,c,c-c,...]
			string[] books = wordSpaceRegEx.Split(editableString).Where(book => book.Length > 0).ToArray();

			// First clear permissions for books selected in this project - still needed though not selected books cleared out by MergePermissionsInto below
			foreach (var bookNum in _scrText.BooksPresentSet.SelectedBookNumbers)
			{
				_projectPermissionManager.SetPermission(reguser, bookNum, PermissionSet.Paratext, false);
			}

			foreach (string book in books)
			{
				// could be like JON[11,12,13,14-16,17,18,19,20,21]
				if (book.Contains("["))
				{
					string[] bookChapters = book.Split('[');
					string bookStr = bookChapters.First();
					// parse the chapters to set
					string[] chapList = bookChapters.Last().Trim(new[] { '[', ']' }).Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
					var bookNum = Canon.BookIdToNumber(bookStr);
					// Add each chapterish ("5" or "7-9") to set
					foreach (string chapter in chapList)
					{
						if (chapter.Contains('-'))
						{
							string[] chapterRange = chapter.Split('-');
							// assign chapter numbers in chapter range
							for (int i = int.Parse(chapterRange[0]); i <= int.Parse(chapterRange[1]); i++)
							{
								_projectPermissionManager.SetPermission(reguser, bookNum, i, _scrText.Settings.Versification, PermissionSet.Paratext, true);
							}
						}
						else
						{
							// single chapter number
							_projectPermissionManager.SetPermission(reguser, bookNum, int.Parse(chapter), _scrText.Settings.Versification, PermissionSet.Paratext, true);
						}
					}
				}
				else
				{
					// A book without brackets grants the whole book.
					var bookNum = Canon.BookIdToNumber(book);
					_projectPermissionManager.SetPermission(reguser, bookNum, PermissionSet.Paratext, true);
				}
			}
		}

		public void SetAllBooks(string reguser, bool granted)
		{
			_projectPermissionManager.SetPermission(reguser, 0, PermissionSet.Paratext, granted);
		}

		public static IEnumerable<string> GetAllOtherPermissions()
		{
			var others = new List<string>();
			foreach (PermissionInfo permission in PermissionManager.AllPermissions)
			{
				others.Add(permission.Type.ToString());
			}
			return others;
		}

		private ProjectPermissionManager _projectPermissionManager;
		readonly ScrText _scrText;

		/// <summary>
		/// Get the permissions the user has that aren't filtered into their
		/// other permissions yet.
		/// </summary>
		public string[] GetUsersOtherPermissions(string reguser)
		{
			var others = new List<string>();
			foreach (PermissionInfo permission in PermissionManager.AllPermissions)
			{
				if (_projectPermissionManager.CanEdit(permission.Type, reguser))
				{
					others.Add(permission.Type.ToString());
				}
			}
			return others.ToArray();
		}

		/// <summary>
		/// Set the permissions that aren't handled by the other settings.
		/// </summary>
		public void SetUsersOtherPermissions(string reguser, IEnumerable<string> otherPermissions)
		{
			foreach (PermissionInfo permission in PermissionManager.AllPermissions)
			{
				// Each permission is set to true only if its InternalValue is listed. Every
				// unlisted permission is revoked.
				_projectPermissionManager.SetPermission(reguser, permission.Type, otherPermissions.Contains(permission.Type.InternalValue));
			}
		}
	}
}
