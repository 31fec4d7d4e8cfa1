/*
 * Checks project permissions read from a project's users file, without the launcher. The tests
 * cover what each role may edit by book, chapter and permission type, that changes are written so
 * that a fresh ScrText reads them back, and that a project without a users file restricts no one.
 * Permissions writes the settings and the optional users file into a per-instance temporary folder
 * that Dispose deletes.
 */
using System;
using System.IO;
using Paratext.Data;
using Paratext.Data.Users;
using SIL.Scripture;
using Xunit;

namespace PTLite.Tests
{
	public class NotesRulesTests : IDisposable
	{
		readonly string _folder = Path.Combine(Path.GetTempPath(), "ptlite-users-" + Guid.NewGuid().ToString("N"));

		public void Dispose() => Directory.Delete(_folder, true);

		ProjectPermissionManager Permissions(string users)
		{
			Directory.CreateDirectory(_folder);
			File.WriteAllText(Path.Combine(_folder, "Settings.xml"), "<ScriptureText><Name>P</Name></ScriptureText>");
			if (users != null)
				File.WriteAllText(Path.Combine(_folder, ProjectPermissionManager.FileName), "<ProjectUsers>" + users + "</ProjectUsers>");
			return (ProjectPermissionManager)new ScrText(_folder).Permissions;
		}

		[Fact]
		public void Permission_ByBookChapterAndRole()
		{
			ProjectPermissionManager permissions = Permissions("<User Name=\"Anna\" Role=\"Administrator\" />" +
				"<User Name=\"Ben\" Role=\"Translator\"><Book Id=\"MAT\" /><Book Id=\"GEN\" Chapters=\"1 2\" /><Permission Type=\"Renderings\" /></User>" +
				"<User Name=\"Obi\" Role=\"Observer\"><Book Id=\"MAT\" /><Permission Type=\"Renderings\" /></User>");
			// Ben's MAT has no Chapters, so the whole book is editable, chapter 0 included, with a
			// chapter count of -1; GEN lists only chapters 1 and 2, so GEN chapters 0 and 3 are
			// refused and the count is 2.
			const int GEN = 1, EXO = 2, MAT = 40;
			Assert.True(permissions.CanEdit(EXO, 3, "Anna", PermissionSet.Paratext));
			Assert.True(permissions.CanEdit(PermissionType.TermsList, "Anna"));
			Assert.True(permissions.CanEdit(MAT, 0, "Ben", PermissionSet.Paratext));
			Assert.True(permissions.CanEdit(GEN, 2, "Ben", PermissionSet.Paratext));
			Assert.False(permissions.CanEdit(GEN, 3, "Ben", PermissionSet.Paratext));
			Assert.False(permissions.CanEdit(GEN, 0, "Ben", PermissionSet.Paratext));
			Assert.False(permissions.CanEdit(EXO, 1, "Ben", PermissionSet.Paratext));
			Assert.True(permissions.CanEdit(PermissionType.Renderings, "Ben"));
			Assert.False(permissions.CanEdit(PermissionType.Spellings, "Ben"));
			Assert.Equal(-1, permissions.GetEditableChapterCount(MAT, PermissionSet.Paratext, "Ben"));
			Assert.Equal(2, permissions.GetEditableChapterCount(GEN, PermissionSet.Paratext, "Ben"));
			// Obi is an Observer, so the listed book and Renderings grant nothing; Zed, absent
			// from the file, gets nothing either.
			Assert.False(permissions.CanEdit(MAT, 1, "Obi", PermissionSet.Paratext));
			Assert.False(permissions.CanEdit(PermissionType.Renderings, "Obi"));
			Assert.False(permissions.CanEdit(MAT, 1, "Zed", PermissionSet.Paratext));

			// Removing chapter 1 and adding chapter 5 keeps the GEN count at 2; reread reads the
			// users file again through a new ScrText.
			permissions.SetPermission("Ben", GEN, 1, ScrVers.English, PermissionSet.Paratext, false);
			permissions.SetPermission("Ben", GEN, 5, ScrVers.English, PermissionSet.Paratext, true);
			permissions.SetPermission("Ben", MAT, PermissionSet.Paratext, false);
			ProjectPermissionManager reread = (ProjectPermissionManager)new ScrText(_folder).Permissions;
			Assert.False(reread.CanEdit(GEN, 1, "Ben", PermissionSet.Paratext));
			Assert.True(reread.CanEdit(GEN, 5, "Ben", PermissionSet.Paratext));
			Assert.Equal(2, reread.GetEditableChapterCount(GEN, PermissionSet.Paratext, "Ben"));
			Assert.False(reread.CanEdit(MAT, 1, "Ben", PermissionSet.Paratext));
		}

		[Fact]
		public void Permission_AProjectWithoutUsersRestrictsNoOne()
		{
			ProjectPermissionManager permissions = Permissions(null);
			Assert.True(permissions.CanEdit(1, 1, "Zed", PermissionSet.Write));
			Assert.True(permissions.CanEdit(PermissionType.Progress, "Zed"));
			Assert.True(permissions.HaveRoleNotObserver);
		}
	}
}
