// Stand-in for SIL.WritingSystems (part of SIL's libraries): the writing system definition, the repository and
// factory interfaces that PTLite's AndroidWritingSystemRepository implements, and the SLDR (SIL Locale Data
// Repository) client's settings. The SLDR stand-in never downloads locale data: it keeps its cache settings only.
using System;
using System.Collections.Generic;
using System.IO;
using SIL.Threading;

namespace SIL.WritingSystems
{
	public class WritingSystemDefinition
	{
		public WritingSystemDefinition(string languageTag)
		{
			LanguageTag = languageTag;
		}

		public string LanguageTag { get; }
	}

	public interface IWritingSystemFactory
	{
	}

	public interface IWritingSystemFactory<T> : IWritingSystemFactory where T : WritingSystemDefinition
	{
	}

	public interface IWritingSystemRepository
	{
		WritingSystemDefinition Get(string id);
		IEnumerable<WritingSystemDefinition> AllWritingSystems { get; }
		IWritingSystemFactory WritingSystemFactory { get; }
		bool Contains(string id);
		void Conflate(string wsToConflate, string wsToConflateWith);
		void Remove(string id);
		bool WritingSystemIdHasChanged(string id);
		string WritingSystemIdHasChangedTo(string id);
		void Save();
		int Count { get; }
		event EventHandler<WritingSystemIdChangedEventArgs> WritingSystemIdChanged;
		event EventHandler<WritingSystemDeletedEventArgs> WritingSystemDeleted;
		event EventHandler<WritingSystemConflatedEventArgs> WritingSystemConflated;
	}

	public interface IWritingSystemRepository<T> : IWritingSystemRepository where T : WritingSystemDefinition
	{
		new T Get(string id);
		new IEnumerable<T> AllWritingSystems { get; }
		new IWritingSystemFactory<T> WritingSystemFactory { get; }
		void Set(T ws);
		bool CanSet(T ws);
		bool TryGet(string id, out T ws);
		string GetNewIdWhenSet(T ws);
		bool CanSave(T ws);
		void Replace(string wsLanguageTag, T newWs);
	}

	public class WritingSystemIdChangedEventArgs : EventArgs
	{
		public WritingSystemIdChangedEventArgs(string oldId, string newId)
		{
			OldId = oldId;
			NewId = newId;
		}

		public string OldId { get; }
		public string NewId { get; }
	}

	public class WritingSystemDeletedEventArgs : EventArgs
	{
		public WritingSystemDeletedEventArgs(string id)
		{
			Id = id;
		}

		public string Id { get; }
	}

	public class WritingSystemConflatedEventArgs : EventArgs
	{
		public WritingSystemConflatedEventArgs(string oldId, string newId)
		{
			OldId = oldId;
			NewId = newId;
		}

		public string OldId { get; }
		public string NewId { get; }
	}

	/// <summary>
	/// The SLDR client's settings. PTLite sets the private members by reflection instead of calling Initialize,
	/// so that the cache lock lives in a folder it can write.
	/// </summary>
	public static class Sldr
	{
		private static readonly DateTime DefaultEmbeddedAllTagsTime = DateTime.MinValue; // no language tag list is embedded
		private static GlobalMutex _sldrCacheMutex;
		private static bool _offlineMode;
		private static DateTime _embeddedAllTagsTime;

		public static bool IsInitialized => _sldrCacheMutex != null;

		public static string SldrCachePath { get; set; }

		private static string DefaultSldrCachePath =>
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SIL", "SldrCache");

		public static void Initialize(bool offlineMode = false)
		{
			if (IsInitialized)
				return;
			_sldrCacheMutex = new GlobalMutex("SldrCache");
			_offlineMode = offlineMode;
			SldrCachePath = DefaultSldrCachePath;
			_embeddedAllTagsTime = DefaultEmbeddedAllTagsTime;
		}
	}
}
