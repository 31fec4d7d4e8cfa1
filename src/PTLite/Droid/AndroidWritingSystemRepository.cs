/*
 * Implements the writing-system repository interface with minimal behaviour. Many members throw
 * NotImplementedException, CanSet returns false, Save only logs, and TryGet returns true with an
 * "en" definition for any id. When Sldr is not yet initialized, the constructor assigns Sldr's
 * private static fields through reflection. These are a StubGlobalMutex whose lock lives in the
 * given writable location, offline mode taken from internet status, the default cache path and the
 * default embedded tags time. Explicit interface members forward to the public ones, so both call
 * routes behave alike.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Paratext.Data;
using SIL.WritingSystems;


namespace PTLite.Droid
{
	public class AndroidWritingSystemRepository : IWritingSystemRepository<WritingSystemDefinition>
	{
		/// <summary>
		/// Receives the warnings from the minimal members and the error from failed reflection.
		/// </summary>
		private readonly ILog _log;
		public AndroidWritingSystemRepository(string writableLockLocation, ILog log)
		{
			_log = log;
			// If Sldr already reports itself initialized, the constructor only stores the log.
			if (!Sldr.IsInitialized)
			{
				try
				{
					Type sldrType = typeof(Sldr);
					// The cache mutex is named "SldrCache" and places its lock file under
					// writableLockLocation.
					sldrType.GetField("_sldrCacheMutex", BindingFlags.Static | BindingFlags.NonPublic)
						.SetValue(null, new StubGlobalMutex("SldrCache", writableLockLocation));
					// Offline mode is on for any InternetAccess status other than Available.
					sldrType.GetField("_offlineMode", BindingFlags.Static | BindingFlags.NonPublic)
						.SetValue(null, InternetAccess.Status != InternetAccessStatus.Available);
					// Reads the private default cache path and assigns it to the public
					// SldrCachePath property.
					object defaultSldrCachePath = sldrType.GetProperty("DefaultSldrCachePath",
						BindingFlags.Static | BindingFlags.NonPublic).GetValue(null, null);
					sldrType.GetProperty("SldrCachePath", BindingFlags.Static | BindingFlags.Public)
						.SetValue(null, defaultSldrCachePath, null);
					object defaultEmbeddedAllTagsTime = sldrType.GetField("DefaultEmbeddedAllTagsTime", BindingFlags.Static | BindingFlags.NonPublic)
						.GetValue(null);
					sldrType.GetField("_embeddedAllTagsTime", BindingFlags.Static | BindingFlags.NonPublic)
						.SetValue(null, defaultEmbeddedAllTagsTime);
				}
				catch (NotSupportedException)
				{
					// Only NotSupportedException is caught and logged. A missing field makes
					// GetField return null, and the resulting NullReferenceException escapes the
					// constructor.
					_log.Error("PTLite", "Sldr.Initialize(true) threw notSupported Exception.");
				}
			}
		}

		public void Set(WritingSystemDefinition ws)
		{
			throw new NotImplementedException();
		}

		bool IWritingSystemRepository<WritingSystemDefinition>.CanSet(WritingSystemDefinition ws)
		{
			return CanSet(ws);
		}

		public WritingSystemDefinition Get(string id)
		{
			throw new NotImplementedException();
		}

		bool IWritingSystemRepository<WritingSystemDefinition>.TryGet(string id, out WritingSystemDefinition ws)
		{
			return TryGet(id, out ws);
		}

		string IWritingSystemRepository<WritingSystemDefinition>.GetNewIdWhenSet(WritingSystemDefinition ws)
		{
			return GetNewIdWhenSet(ws);
		}

		bool IWritingSystemRepository<WritingSystemDefinition>.CanSave(WritingSystemDefinition ws)
		{
			return CanSave(ws);
		}

		public void Replace(string wsLanguageTag, WritingSystemDefinition newWs)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// This get-only property is never assigned, so it stays null, as do WritingSystemFactory
		/// and Count's default of zero.
		/// </summary>
		public IEnumerable<WritingSystemDefinition> AllWritingSystems { get; }

		/// <summary>
		/// Factory creating new writing systems
		/// </summary>
		public IWritingSystemFactory<WritingSystemDefinition> WritingSystemFactory { get; }

		void IWritingSystemRepository<WritingSystemDefinition>.Set(WritingSystemDefinition ws)
		{
			Set(ws);
		}

		public bool CanSet(WritingSystemDefinition ws)
		{
			// Logs a warning on each call and returns false for any definition.
			_log.Warn("PTLite", "Canset: PTLite WS info is just a stub...");
			return false;
		}

		WritingSystemDefinition IWritingSystemRepository.Get(string id)
		{
			return Get(id);
		}

		public bool TryGet(string id, out WritingSystemDefinition ws)
		{
			// PTLite WS information is just a stub.
			_log.Warn("PTLite", "TryGet: PTLite WS info is just a stub...");

			// Make a stub of the ldmlSupplemental.dtd file if it doesn't exist yet.
			string settingsCommonLdmlPath= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),"settings","common","dtd");
			string fullSupplementalCurrencyFileName = Path.Combine(settingsCommonLdmlPath, "ldmlSupplemental.dtd");
			// The dtd file is written only when missing, and CreateDirectory does nothing if the
			// folder already exists.
			if ( false == File.Exists(Path.Combine(fullSupplementalCurrencyFileName)) )
			{
				Directory.CreateDirectory(settingsCommonLdmlPath);
				File.WriteAllText(Path.Combine(fullSupplementalCurrencyFileName), "<!ELEMENT supplementalData ( currencyData ) >");
			}

			// The working directory is saved and restored, so the definition is built with
			// settings/common/dtd as the current directory and the process ends up where it
			// started.
			string currentDirectory = Directory.GetCurrentDirectory();
			//CurrentDirectory wasn't being reliably the same place we wrote the file, so set it now:
			Directory.SetCurrentDirectory(settingsCommonLdmlPath);
			// The id argument is ignored, so each call yields a new "en" definition.
			ws = new WritingSystemDefinition("en");
			Directory.SetCurrentDirectory(currentDirectory);
			return true;
		}

		public string GetNewIdWhenSet(WritingSystemDefinition ws)
		{
			throw new NotImplementedException();
		}

		public bool Contains(string id)
		{
			throw new NotImplementedException();
		}

		public void Conflate(string wsToConflate, string wsToConflateWith)
		{
			throw new NotImplementedException();
		}

		public void Remove(string id)
		{
			throw new NotImplementedException();
		}

		public bool WritingSystemIdHasChanged(string id)
		{
			throw new NotImplementedException();
		}

		public string WritingSystemIdHasChangedTo(string id)
		{
			throw new NotImplementedException();
		}

		public bool CanSave(WritingSystemDefinition ws)
		{
			throw new NotImplementedException();
		}

		public void Save()
		{
			// Nothing is persisted; each call only logs a warning.
			_log.Warn("PTLite", "Save: PTLite WS info is just a stub...");
		}

		public int Count { get; }

		/// <summary>
		/// None of the three events is raised by this class.
		/// </summary>
		public event EventHandler<SIL.WritingSystems.WritingSystemIdChangedEventArgs> WritingSystemIdChanged;
		public event EventHandler<SIL.WritingSystems.WritingSystemDeletedEventArgs> WritingSystemDeleted;
		public event EventHandler<SIL.WritingSystems.WritingSystemConflatedEventArgs> WritingSystemConflated;
		/// <summary>
		/// The non-generic interface views return the same property values as the generic ones.
		/// </summary>
		IEnumerable<WritingSystemDefinition> IWritingSystemRepository.AllWritingSystems => AllWritingSystems;
		IWritingSystemFactory IWritingSystemRepository.WritingSystemFactory => WritingSystemFactory;
	}
}
