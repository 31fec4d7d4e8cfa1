// Stand-in for SIL.Scripture's ScrVers and ScrVersType (part of SIL's libraries): a versification by name,
// whose verse counts come from Versification.Table.Implementation.
using System;

namespace SIL.Scripture
{
	/// <summary>The standard versifications (the numbers are those a project's settings file stores).</summary>
	public enum ScrVersType
	{
		Unknown = 0,
		Original = 1,
		Septuagint = 2,
		Vulgate = 3,
		English = 4,
		RussianProtestant = 5,
		RussianOrthodox = 6
	}

	public sealed class ScrVers : IEquatable<ScrVers>
	{
		private Versification _versInfo;

		public ScrVers(ScrVersType type) : this(type.ToString())
		{
		}

		/// <summary>The versification of this name in the versification table (loaded on first use).</summary>
		public ScrVers(string name)
		{
			Name = name;
		}

		public ScrVers(Versification versInfo)
		{
			Name = versInfo.Name;
			_versInfo = versInfo;
		}

		public static ScrVers Original => new ScrVers(ScrVersType.Original);

		public static ScrVers English => new ScrVers(ScrVersType.English);

		public string Name { get; }

		public ScrVersType Type => VersInfo.Type;

		public Versification VersInfo => _versInfo ?? (_versInfo = Versification.Table.Implementation.Get(Name));

		public int GetLastChapter(int bookNum) => VersInfo.GetLastChapter(bookNum);

		public int GetLastVerse(int bookNum, int chapterNum) => VersInfo.GetLastVerse(bookNum, chapterNum);

		/// <summary>The verse (BBBCCCVVV) of the target versification that is the given verse of this one.</summary>
		internal int ChangeVersification(int bbbcccvvv, ScrVers target)
		{
			if (target == null || target == this)
				return bbbcccvvv;
			return target.VersInfo.FromOriginal(VersInfo.ToOriginal(bbbcccvvv));
		}

		public bool Equals(ScrVers other) => !ReferenceEquals(other, null) && Name == other.Name;

		public override bool Equals(object obj) => Equals(obj as ScrVers);

		public override int GetHashCode() => Name.GetHashCode();

		public static bool operator ==(ScrVers a, ScrVers b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

		public static bool operator !=(ScrVers a, ScrVers b) => !(a == b);

		public override string ToString() => Name;
	}
}
