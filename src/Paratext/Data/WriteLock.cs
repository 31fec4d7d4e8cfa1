using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>What a write lock lets its holder write: one book of a project, or the whole project (book 0).</summary>
	public sealed class WriteScope
	{
		WriteScope(ScrText project, int bookNum)
		{
			Project = project;
			BookNum = bookNum;
		}

		/// <summary>
		/// Book 0 stands for the whole project.
		/// </summary>
		public static WriteScope ProjectText(ScrText project, int bookNum = 0) => new WriteScope(project, bookNum);

		/// <summary>Every project's text (no project named).</summary>
		public static WriteScope AllProjects() => new WriteScope(null, 0);

		/// <summary>One file of a project's folder.</summary>
		public static WriteScope ProjectFile(ScrText project, string fileName) => new WriteScope(project, 0) { LastPathPart = fileName };

		/// <summary>The file the scope covers (null for a project's text).</summary>
		public string LastPathPart { get; private set; }

		public ScrText Project { get; }

		public int BookNum { get; }

		/// <summary>
		/// A scope of book 0 covers every book of its project.
		/// </summary>
		public bool Covers(ScrText project, int bookNum) => Project == project && (BookNum == 0 || BookNum == bookNum);

		public override string ToString() => BookNum == 0 ? Project.Name : Project.Name + " " + Canon.BookNumberToId(BookNum);
	}

	/// <summary>Held while a project is written (one holder at a time for each project); disposing it releases it.</summary>
	public sealed class WriteLock : IDisposable
	{
		readonly WriteLockManager _manager;

		internal WriteLock(WriteLockManager manager, WriteScope scope)
		{
			_manager = manager;
			Scope = scope;
		}

		public WriteScope Scope { get; }

		public bool IsReleased { get; internal set; }

		/// <summary>
		/// A second Dispose does nothing, because Release checks IsReleased.
		/// </summary>
		public void Dispose() => _manager.Release(this);
	}

	/// <summary>Gives out the projects' write locks.</summary>
	public sealed class WriteLockManager
	{
		/// <summary>
		/// Null stands for the all-projects lock.
		/// </summary>
		readonly HashSet<ScrText> _lockedProjects = new HashSet<ScrText>();
		readonly List<Action<WriteLock, WriteScope>> _changeListeners = new List<Action<WriteLock, WriteScope>>();
		readonly Dictionary<Action<WriteLock, WriteScope>, Action<WriteLock, WriteScope>> _filteredListeners =
			new Dictionary<Action<WriteLock, WriteScope>, Action<WriteLock, WriteScope>>(); // a priority listener's filter

		public static WriteLockManager Default { get; } = new WriteLockManager();

		/// <summary>The write lock of the scope's project, once no one else holds it (it is not re-entrant); of all projects
		/// (no project named), once no one holds any project's.</summary>
		public WriteLock ObtainLock(WriteScope scope)
		{
			lock (_lockedProjects)
			{
				// The loop waits while all projects are locked, or while any project is locked
				// when all are wanted, or while this project is locked. Add takes the project only
				// when the other tests pass. Books are ignored, so two books of one project still
				// wait for each other.
				while (_lockedProjects.Contains(null) || (scope.Project == null && _lockedProjects.Count > 0) || !_lockedProjects.Add(scope.Project))
					Monitor.Wait(_lockedProjects);
			}
			return new WriteLock(this, scope);
		}

		internal void Release(WriteLock writeLock)
		{
			lock (_lockedProjects)
			{
				if (writeLock.IsReleased)
					return;
				writeLock.IsReleased = true;
				_lockedProjects.Remove(writeLock.Scope.Project);
				// PulseAll is used because waiters wait for different projects, and each must test
				// again.
				Monitor.PulseAll(_lockedProjects);
			}
			// Listeners run on a copy, outside both locks, so a listener may add or remove
			// listeners or obtain a lock.
			List<Action<WriteLock, WriteScope>> listeners;
			lock (_changeListeners)
				listeners = _changeListeners.ToList();
			foreach (var listener in listeners)
				listener(writeLock, writeLock.Scope);
		}

		/// <summary>Adds a listener that hears of each write scope whose lock is released (what it covers may have changed).</summary>
		public void AddChangeListener(Action<WriteLock, WriteScope> listener)
		{
			lock (_changeListeners)
				_changeListeners.Add(listener);
		}

		/// <summary>Adds a listener that hears of the write scopes within <paramref name="scope"/> (all projects when it names
		/// none) whose lock is released, before the other listeners when it has <paramref name="priority"/>.</summary>
		public void AddPriorityChangeListener(Action<WriteLock, WriteScope> listener, bool priority, WriteScope scope)
		{
			Action<WriteLock, WriteScope> filtered = (writeLock, written) =>
			{
				if (scope.Project == null || scope.Project == written.Project)
					listener(writeLock, written);
			};
			lock (_changeListeners)
			{
				// Priority listeners go first, and a later one goes before earlier ones.
				_changeListeners.Insert(priority ? 0 : _changeListeners.Count, filtered);
				// The wrapper is kept by the caller's listener so that RemoveChangeListener can
				// find it.
				_filteredListeners[listener] = filtered;
			}
		}

		public void RemoveChangeListener(Action<WriteLock, WriteScope> listener)
		{
			lock (_changeListeners)
				_changeListeners.Remove(_filteredListeners.Remove(listener, out var filtered) ? filtered : listener);
		}
	}
}
