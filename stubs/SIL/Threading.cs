// Stand-in for SIL.Threading's GlobalMutex (part of SIL's libraries): a named lock that holds across processes,
// kept as an exclusively opened lock file (the adapter's _name is the lock file's path).
using System;
using System.IO;
using System.Threading;

namespace SIL.Threading
{
	public class GlobalMutex : IDisposable
	{
		private readonly FileLockAdapter _adapter;
		private bool _initialized;

		public GlobalMutex(string name)
		{
			_adapter = new FileLockAdapter(Path.Combine(Path.GetTempPath(), name + ".lock"));
		}

		/// <summary>Waits until no other thread or process holds the lock and takes it; dispose the result to release it.</summary>
		public IDisposable Lock()
		{
			if (!_initialized)
			{
				_adapter.CreateFolder();
				_initialized = true;
			}
			_adapter.Lock();
			return new Releaser(_adapter);
		}

		public void Dispose()
		{
			_adapter.Close();
		}

		private sealed class Releaser : IDisposable
		{
			private FileLockAdapter _adapter;

			public Releaser(FileLockAdapter adapter)
			{
				_adapter = adapter;
			}

			public void Dispose()
			{
				_adapter?.Unlock();
				_adapter = null;
			}
		}

		private sealed class FileLockAdapter
		{
			private readonly object _threadLock = new object();
			private string _name;
			private FileStream _lockFile;
			private int _depth;

			public FileLockAdapter(string name)
			{
				_name = name;
			}

			public void CreateFolder()
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_name)));
			}

			public void Lock()
			{
				Monitor.Enter(_threadLock);
				if (_depth++ > 0)
					return;
				while (true)
				{
					try
					{
						_lockFile = new FileStream(_name, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
						return;
					}
					catch (IOException)
					{
						Thread.Sleep(20); // another process holds the lock
					}
				}
			}

			public void Unlock()
			{
				if (--_depth == 0)
					Close();
				Monitor.Exit(_threadLock);
			}

			public void Close()
			{
				_lockFile?.Dispose();
				_lockFile = null;
			}
		}
	}
}
